/*
 * Builds Modbus request frames for a device's list of data points and decodes the replies into the
 * points' values. GetSendInfo and GetSendFrame merge points that sit at consecutive register
 * addresses under one function code into as few ModbusInfo frames as they can. InitSendFrame
 * stores those frames in m_SndFrame, and MakeSendData turns them into outgoing bytes one at a
 * time, cycling through them. DealReceiveData matches each reply to the frame sent last and checks
 * it; for function code 3 it passes the register bytes to ExplainReceiveData, which reorders them
 * for the device's byte order and writes each point's dCurValue through ExplainData. For writes,
 * GetBytesFromData encodes each value in the configured byte order before GetSendFrame builds the
 * frames. InitSendFrame must run before MakeSendData, and each DealReceiveData call must follow
 * the MakeSendData call whose reply it handles.
 */
using System;
using System.Collections.Generic;
using System.Text;
using PowerMonitor.BaseCtrl;
using PowerMonitor.Common;
using System.Collections;
using System.IO.Ports;
using System.Windows.Forms;


namespace PowerMonitor.ModbusDev
{
    /// <summary>
    /// Holds the state of one poll cycle: m_SndFrame and m_iSendIndex are filled by InitSendFrame,
    /// advanced by MakeSendData and read back by DealReceiveData, so those three must be used for
    /// the same device in that order. m_bDataToSend holds the bytes from the last successful
    /// MakeSendData. GetSendFrame and GetBytesFromData build their results locally and leave that
    /// state alone.
    /// </summary>
    public class InnerModbusPro
    {
        /// <summary>
        /// 规约编码
        /// </summary>
        public int strProID
        {
            get { return 0; }
        }
        /// <summary>
        /// 协议名称
        /// </summary>
        public string strProcName
        {
            get { return "内部Modbus协议"; }
        }
        /// <summary>
        /// 协议版本
        /// </summary>
        public string strVesion
        {
            get { return "V14-10-0-001"; }
        }
        /// <summary>
        /// 初始化发送帧
        /// </summary>
        public bool InitSendFrame(ref InnerModbusDevice pDevice)
        {
            // The index goes back to the first frame because GetSendInfo replaces the whole frame
            // list, and an old index could point past the end of a shorter list.
            m_iSendIndex = 0;
            return GetSendInfo(ref pDevice);
        }
        /// <summary>
        /// 得到要发送的数据信息
        /// </summary>
        private bool GetSendInfo(ref InnerModbusDevice pDevice)
        {
            // A null or empty point list yields false with m_SndFrame left as it was, so
            // MakeSendData keeps cycling through the previous frames.
            if (pDevice.m_DataList == null || pDevice.m_DataList.Count == 0) return false;
            m_SndFrame.Clear();
            ModbusInfo pInfo;
            // i is the register width of the current point and j that of the point before it.
            // RegNum counts the registers of merged points before the previous one, so a frame's
            // size is RegNum + j when it closes. nextAddr is the address the next point must have
            // to join the frame.
            byte bFunCode = 3;
            ushort usRegAddr = 0;
            ushort nextAddr = 61439;
            ushort RegNum = 0;
            ushort i = 2;
            ushort j = 0;
            int frameStartIndex = 0;
            //整理了多个数据寄存器，使呼唤报文个数尽量少

            bFunCode = pDevice.m_DataList[0].bFunCode;
            usRegAddr = pDevice.m_DataList[0].usRegAddr;
            nextAddr = usRegAddr;

            // Register widths are two for INT32, UINT32, FLOAT and the four-byte BCD types, one
            // for the 16-bit types, the two-byte BCD types, WORD and BYTE, and four for DOUBLE and
            // LONG; any other type keeps the previous width, which starts at two.
            eDataType type = pDevice.m_DataList[0].dataType;
            if (type == eDataType.INT32 || type == eDataType.UINT32 || type == eDataType.FLOAT ||
                type == eDataType.BCD8 || type == eDataType.BCD6_2 || type == eDataType.BCD4_4)
                i = 2;
            else if (type == eDataType.SHORT || type == eDataType.USHORT || type == eDataType.BCD4 || type == eDataType.BCD2_2 || type == eDataType.BCD1_3 || type == eDataType.WORD || type == eDataType.BYTE)
                i = 1;
            else if (type == eDataType.DOUBLE || type == eDataType.LONG)
                i = 4;
            // j starts as the first point's width, the amount nextAddr moves before the second
            // point is compared.
            j = i;
            // Example with function code 3: FLOAT at 100, SHORT at 102, INT32 at 103, SHORT at
            // 200. The SHORT and INT32 join the frame (RegNum 2, then 3); 200 is not 105, so a
            // frame with address 100, 3 + 2 = 5 registers and startIndex 0 is stored, and the
            // final frame after the loop covers address 200 with 1 register and startIndex 3.
            for (int iloop = 1; iloop < pDevice.m_DataList.Count; iloop++)
            {
                type = pDevice.m_DataList[iloop].dataType;
                if (type == eDataType.INT32 || type == eDataType.UINT32 || type == eDataType.FLOAT ||
                    type == eDataType.BCD8 || type == eDataType.BCD6_2 || type == eDataType.BCD4_4)
                    i = 2;
                else if (type == eDataType.SHORT || type == eDataType.USHORT || type == eDataType.BCD4 || type == eDataType.BCD2_2 || type == eDataType.BCD1_3 || type == eDataType.WORD || type == eDataType.BYTE)
                    i = 1;
                else if (type == eDataType.DOUBLE || type == eDataType.LONG)
                    i = 4;
                // Adding the previous point's width gives the address where this point must start
                // to extend the frame. Merging only happens when the list is sorted by address; a
                // gap, a repeat of the same address or a change of function code starts a new
                // frame. nextAddr is a ushort, so the sum wraps past 65535.
                nextAddr += j;
                if (nextAddr == pDevice.m_DataList[iloop].usRegAddr && bFunCode == pDevice.m_DataList[iloop].bFunCode)
                {
                    // Only the previous point's width is added here; this point's width waits in j
                    // until the frame closes or another point joins.
                    RegNum += j;
                    j = i;

                    nextAddr = pDevice.m_DataList[iloop].usRegAddr;
                }
                else
                {
                    pInfo = new ModbusInfo();
                    pInfo.FunCode = bFunCode;
                    pInfo.RegAddr = usRegAddr;
                    // Closing the frame counts the previous point's width j, which was not yet
                    // added; only after that does j take this point's width for the new frame.
                    pInfo.RegNum = (ushort)(RegNum + j);
                    j = i;
                    // startIndex is the list position of the frame's first point, and
                    // ExplainReceiveData starts decoding from that position.
                    pInfo.startIndex = frameStartIndex;
                    m_SndFrame.Add(pInfo);
                    usRegAddr = pDevice.m_DataList[iloop].usRegAddr;
                    bFunCode = pDevice.m_DataList[iloop].bFunCode;
                    RegNum = 0;
                    frameStartIndex = iloop;
                    nextAddr = usRegAddr;
                }
            }
            // The open frame is stored after the loop in every case; both branches leave j equal
            // to i, so RegNum + i counts its last point. A one-point list gives a single frame of
            // that point's width.
            pInfo = new ModbusInfo();
            pInfo.FunCode = pDevice.m_DataList[frameStartIndex].bFunCode;
            pInfo.RegAddr = usRegAddr;
            pInfo.RegNum = (ushort)(RegNum + i);
            pInfo.startIndex = frameStartIndex;
            m_SndFrame.Add(pInfo);
            if (m_SndFrame.Count <= 0) return false;
            return true;
        }

        /// <summary>
        /// Groups List_Data into frames the same way GetSendInfo does, but records each frame's
        /// startIndex as the ItemId of its first item rather than its list position, and builds
        /// every frame's request with Addr as the device address. It returns a new list, which is
        /// empty for a null or empty input.
        /// </summary>
        public List<ModbusInfo> GetSendFrame(byte Addr, List<DevDataItem> List_Data,eByteSqueue bytesqueue)
        {
            List<ModbusInfo> pList = new List<ModbusInfo>();
            if (List_Data == null || List_Data.Count == 0) return pList;
            pList.Clear();
            ModbusInfo pInfo;
            byte bFunCode = 3;
            ushort usRegAddr = 0;
            ushort nextAddr = 61439;
            ushort RegNum = 0;
            ushort i = 2;
            ushort j = 0;
            int frameStartIndex = 0;
            //整理了多个数据寄存器，使呼唤报文个数尽量少

            bFunCode = List_Data[0].bFunCode;
            usRegAddr = List_Data[0].usRegAddr;
            nextAddr = usRegAddr;

            eDataType type = List_Data[0].dataType;
            if (type == eDataType.INT32 || type == eDataType.UINT32 || type == eDataType.FLOAT ||
                type == eDataType.BCD8 || type == eDataType.BCD6_2 || type == eDataType.BCD4_4)
                i = 2;
            else if (type == eDataType.SHORT || type == eDataType.USHORT || type == eDataType.BCD4 || type == eDataType.BCD2_2 || type == eDataType.BCD1_3 || type == eDataType.WORD || type == eDataType.BYTE)
                i = 1;
            else if (type == eDataType.DOUBLE || type == eDataType.LONG)
                i = 4;
            j = i;
            for (int iloop = 1; iloop < List_Data.Count; iloop++)
            {
                type = List_Data[iloop].dataType;
                if (type == eDataType.INT32 || type == eDataType.UINT32 || type == eDataType.FLOAT ||
                    type == eDataType.BCD8 || type == eDataType.BCD6_2 || type == eDataType.BCD4_4)
                    i = 2;
                else if (type == eDataType.SHORT || type == eDataType.USHORT || type == eDataType.BCD4 || type == eDataType.BCD2_2 || type == eDataType.BCD1_3 || type == eDataType.WORD || type == eDataType.BYTE)
                    i = 1;
                else if (type == eDataType.DOUBLE || type == eDataType.LONG)
                    i = 4;
                nextAddr += j;
                if (nextAddr == List_Data[iloop].usRegAddr && bFunCode == List_Data[iloop].bFunCode)
                {
                    RegNum += j;
                    j = i;                   
                    nextAddr = List_Data[iloop].usRegAddr;
                }
                else
                {
                    pInfo = new ModbusInfo();
                    pInfo.FunCode = bFunCode;
                    pInfo.RegAddr = usRegAddr;
                    pInfo.RegNum = (ushort)(RegNum + j);
                    j = i;
                    // Here startIndex holds an ItemId, and the write-data loops below find items
                    // by matching ItemId against startIndex + k.
                    pInfo.startIndex = List_Data[frameStartIndex].ItemId;
                    pList.Add(pInfo);
                    usRegAddr = List_Data[iloop].usRegAddr;
                    bFunCode = List_Data[iloop].bFunCode;
                    RegNum = 0;
                    frameStartIndex = iloop;
                    nextAddr = usRegAddr;
                }
            }
            pInfo = new ModbusInfo();
            pInfo.FunCode = List_Data[frameStartIndex].bFunCode;
            pInfo.RegAddr = usRegAddr;
            // As in GetSendInfo, the last open frame is added after the loop, so any non-empty
            // input yields at least one frame.
            pInfo.RegNum = (ushort)(RegNum + i);
            pInfo.startIndex = List_Data[frameStartIndex].ItemId;
            pList.Add(pInfo);
            if (pList.Count <= 0) return pList;

            
            //赋值下发数据并且生成对应的报文通讯数据
            
            ArrayList al = new ArrayList();
            // For frames whose function code is not 3, the write bytes come from items with the
            // frame's function code whose ItemIds run on from startIndex in steps of one, each
            // encoded by GetBytesFromData in bytesqueue order. Every scan walks List_Data from the
            // front and stops at the first item that breaks the run once one has matched, so the
            // items need to appear in the list in ItemId order. Function code 3 frames carry no
            // write data and are only built.
            for (int fi = 0; fi < pList.Count; fi++)
            {

                pList[fi].DevAddr = Addr;
                if (pList[fi].FunCode != 3)
                {
                    int k = 0;
                    // A frame that has a successor is bounded by the successor's startIndex; the
                    // last frame takes its run to the end.
                    if (fi < pList.Count - 1)
                    {
                        al.Clear();
                        // k carries over between passes of this span loop, so a later pass only
                        // adds items while its scan from the front of the list keeps finding
                        // ItemId startIndex + k.
                        for (int k1 = pList[fi].startIndex; k1 <= pList[fi + 1].startIndex; k1++)
                        {
                            // When the next frame has a different function code, the function code
                            // check already keeps its items out, so a single scan is done without
                            // excluding the next frame's start, and the span loop is left.
                            if (pList[fi].FunCode != pList[fi + 1].FunCode)
                            {
                                for (int i1 = 0; i1 < List_Data.Count; i1++)
                                {
                                    if (List_Data[i1].ItemId == pList[fi].startIndex + k && List_Data[i1].bFunCode == pList[fi].FunCode)
                                    {
                                        k++;
                                        // The null check turns a failed encoding into zero bytes,
                                        // because AddRange throws on null.
                                        al.AddRange(GetBytesFromData(List_Data[i1].dWriteValue, List_Data[i1].fmult,List_Data[i1].dataType,bytesqueue) ?? new byte[0]);
                                    }
                                    else if (k != 0)
                                        break;
                                }
                                break;
                            }
                            for (int j1 = 0; j1 < List_Data.Count; j1++)
                            {
                                // When both frames share a function code, comparing against the
                                // next frame's startIndex keeps that frame's first item out of
                                // this frame's data.
                                if (List_Data[j1].ItemId == pList[fi].startIndex + k && List_Data[j1].ItemId != pList[fi + 1].startIndex && List_Data[j1].bFunCode == pList[fi].FunCode)
                                {
                                    k++;
                                    al.AddRange(GetBytesFromData(List_Data[j1].dWriteValue, List_Data[j1].fmult, List_Data[j1].dataType, bytesqueue) ?? new byte[0]);
                                }
                                else if (k != 0)
                                    break;
                            }
                        }

                    }
                    else
                    {
                        // The last frame has no successor, so one scan collects its run. al is
                        // empty on entry, because each earlier frame either copied and cleared it
                        // or collected nothing.
                        for (int m = 0; m < List_Data.Count; m++)
                        {
                            if (List_Data[m].ItemId == pList[fi].startIndex + k && List_Data[m].bFunCode == pList[fi].FunCode)
                            {
                                k++;
                                al.AddRange(GetBytesFromData(List_Data[m].dWriteValue, List_Data[m].fmult, List_Data[m].dataType, bytesqueue) ?? new byte[0]);
                            }
                            else if (k != 0)
                                break;
                        }
                    }

                }
                // The buffer is cleared after it is copied, so bytes from one frame never reach
                // the next. A frame with nothing collected keeps whatever WriteData it already
                // had. A value that cannot be encoded adds no bytes, so its frame's data falls
                // short and MakeSendFrame refuses to build it.
                if (al.Count > 0)
                {
                    pList[fi].WriteData = (byte[])al.ToArray(typeof(byte));
                    al.Clear();
                }
                ModbusInfo info = pList[fi];
                Modbus.MakeSendFrame(ref info);
            }

           
            return pList;
        }

        /// <summary>
        /// 由要下发或暂态值给下发数据赋值
        /// </summary>
        public byte[] GetBytesFromData(double dData, float fmult, eDataType dataType, eByteSqueue byteSqueue)
        {
            // The value is divided by fmult and encoded with BitConverter, which gives the least
            // significant byte first on a little-endian machine; the bytes are then rearranged for
            // byteSqueue. Example: dData 12.5 and fmult 0.1 as SHORT; the float 0.1 makes the
            // quotient 124.99999..., Convert rounds it to 125, which gives bytes 7D 00, and 高位在前
            // turns them into 00 7D.
            byte[] Data = null;
            try
            {
                switch (dataType)
                {
                    case eDataType.SHORT:
                        {
                            // Convert.ToInt16 rounds to the nearest whole number, halves to even,
                            // and throws OverflowException outside the short range; the catch
                            // below turns that into a message box and null.
                            Data = BitConverter.GetBytes(Convert.ToInt16((dData / fmult) ));
                        }
                        break;
                    case eDataType.INT32:
                        {
                            Data = BitConverter.GetBytes(Convert.ToInt32((dData / fmult) ));
                        }
                        break;
                    case eDataType.FLOAT:
                        {
                            Data = BitConverter.GetBytes(Convert.ToSingle((dData / fmult) ));
                        }
                        break;
                    case eDataType.USHORT:
                        {
                            Data = BitConverter.GetBytes(Convert.ToUInt16((dData / fmult) ));
                        }
                        break;
                    case eDataType.UINT32:
                        {
                            Data = BitConverter.GetBytes(Convert.ToUInt32((dData / fmult) ));
                        }
                        break;
                    case eDataType.LONG:
                        {
                            Data = BitConverter.GetBytes(Convert.ToInt64((dData / fmult) ));
                        }
                        break;
                    case eDataType.DOUBLE:
                        {
                            Data = BitConverter.GetBytes((dData / fmult));
                        }
                        break;
                    case eDataType.BYTE:
                        // Convert.ToByte only accepts 0 to 255, and the result is widened to a
                        // short so that it still fills a whole register.
                        Data = BitConverter.GetBytes((short)Convert.ToByte((dData / fmult) ));
                        break;
                    case eDataType.BCD8:
                        // The BCD types print the scaled number in decimal and parse those digits
                        // as hex, so each decimal digit becomes one nibble: 56 as BCD4 becomes
                        // 0x0056. The fixed-point forms multiply by 100, 10000 or 1000 first, so
                        // 1.5 as BCD2_2 gives 150 and then 0x0150. A quotient that does not print
                        // as plain digits, such as one with a fraction or a sign, fails to parse
                        // and ends in the catch.
                        Data = BitConverter.GetBytes(Convert.ToUInt32((dData / fmult).ToString(),16));
                        break;
                    case eDataType.BCD6_2:
                        Data = BitConverter.GetBytes(Convert.ToUInt32(((dData * 100) / fmult).ToString(), 16));
                        break;
                    case eDataType.BCD4_4:
                        Data = BitConverter.GetBytes(Convert.ToUInt32(((dData * 10000) / fmult).ToString(), 16));
                        break;
                    case eDataType.BCD4:
                        Data = BitConverter.GetBytes(Convert.ToUInt16((dData / fmult).ToString(), 16));
                        break;
                    case eDataType.BCD2_2:
                        Data = BitConverter.GetBytes(Convert.ToUInt16(((dData * 100) / fmult).ToString(), 16));
                        break;
                    case eDataType.BCD1_3:
                        Data = BitConverter.GetBytes(Convert.ToUInt16(((dData * 1000) / fmult).ToString(), 16));
                        break;
                    // Types without a case, WORD among them, encode to null, which GetSendFrame
                    // replaces with no bytes.
                    default:
                        return null;

                }
            }
            catch (Exception ex)
            {
                // Every conversion failure shows a modal message box and returns null instead of
                // throwing to the caller.
                MessageBox.Show(ex.Message, "数据转换错误");
                return null;
            }

            if (Data == null)
                return null; 
            // On a little-endian machine, a 32-bit value with BitConverter bytes 44 33 22 11 comes
            // out of the cases below as follows. 高位在前 and 高字在前 reverse everything to 11 22 33 44.
            // 低字在前 swaps the bytes inside each two-byte word to 33 44 11 22. 低位在前 leaves 44 33 22
            // 11. 三四一二 swaps words internally, then reverses each four-byte group, giving 22 11 44
            // 33.
            switch (byteSqueue)
            {
                case eByteSqueue.高位在前:
                case eByteSqueue.高字在前:
                    {
                        Array.Reverse(Data, 0, Data.Length);
                    }
                    break;
                case eByteSqueue.低字在前:
                    for (int i = 0; i < (Data.Length / 2); ++i)
                    {
                        Array.Reverse(Data, 2 * i, 2);
                    }
                    break;
                case eByteSqueue.低位在前:
                    break;
                case eByteSqueue.三四一二:
                    {
                        // Two-byte values keep the order BitConverter gave them under this
                        // setting.
                        if (Data.Length <= 2)
                            break;
                        for (int i = 0; i < (Data.Length / 2); ++i)
                        {
                            Array.Reverse(Data, 2 * i, 2);
                        }
                        for (int i = 0; i < (Data.Length / 4); ++i)
                        {
                            Array.Reverse(Data, 4 * i, 4);
                        }

                    }
                    break;
                default:
                    {
                        for (int i = 0; i < Data.Length / 4; ++i)
                        {
                            Data[i] = 0;
                        }
                    }
                    break;
            }

            return Data;

        }

        /// <summary>
        /// 制成下发数据
        /// </summary>
        public bool MakeSendData(ref InnerModbusDevice pDevice)
        {
            // Nothing is built until InitSendFrame has produced frames.
            if (m_SndFrame.Count == 0)
                return false;

            // The device address is taken from pDevice on every call, so the stored frames go out
            // with whatever address is passed.
            m_SndFrame[m_iSendIndex].DevAddr = pDevice.bAddr;
            ModbusInfo info = m_SndFrame[m_iSendIndex];

            // A frame that MakeSendFrame rejects is skipped: the index still advances, so the next
            // call tries the following frame, and m_bDataToSend keeps its old bytes.
            if (!Modbus.MakeSendFrame(ref info))
            {
                m_iSendIndex++;
                if (m_iSendIndex >= m_SndFrame.Count)
                {
                    m_iSendIndex = 0;
                }
                return false;
            }
            m_bDataToSend = info.SendADU;

            // The index wraps to 0 after the last frame, so calls cycle through the frames in
            // order; with three frames the sequence is 0, 1, 2, 0.
            m_iSendIndex++;
            if (m_iSendIndex >= m_SndFrame.Count)
            {
                m_iSendIndex = 0;
            }
            return true;
        }
        /// <summary>
        /// 处理接收数据
        /// </summary>
        public bool DealReceiveData(byte[] pData, ref InnerModbusDevice pDevice,ModbusInfo modinfo)
        {
            // A modinfo passed in by the caller is checked directly. Without one, the reply is
            // matched to the frame that the last MakeSendData call tried.
            ModbusInfo info = null;
            if (modinfo != null)
            {
                modinfo.RecADU = pData;
                info = modinfo;
            }
            else
            {
                // MakeSendData has already moved the index on, so the frame sent is one back. An
                // index of 0 means the index wrapped and the last frame was sent; with three
                // frames, index 0 means frame 2.
                if (m_iSendIndex != 0)
                {
                    info = m_SndFrame[m_iSendIndex - 1];
                }
                else
                {
                    info = m_SndFrame[m_SndFrame.Count - 1];
                }
                info.RecADU = pData;
            }
            
            // CheckRecFrame's result is cast to eErrInfo, and any value except NoErr rejects the
            // reply before anything is decoded.
            eErrInfo err = (eErrInfo)Modbus.CheckRecFrame(ref info);
            if (err != eErrInfo.NoErr)
                return false;
            // Only function code 3 replies carry register values to decode; replies with other
            // codes succeed once the frame check passes.
            if (info.FunCode != 3)
                return true;

            // The payload is the reply without its first three bytes (address, function code and
            // byte count in a Modbus RTU read reply) and the two CRC bytes at the end; a 9-byte
            // reply gives 4 data bytes from offset 3. The payload is copied because
            // ExplainReceiveData reverses bytes in place, so pData stays unchanged.
            byte[] prodataSrc = new byte[pData.Length - 5];
            Buffer.BlockCopy(pData, 3, prodataSrc, 0, pData.Length - 5);
            // ExplainReceiveData returns true on every path, so this method returns false only
            // when the frame check fails.
            bool bIsOk = ExplainReceiveData(ref pDevice, prodataSrc, info);
            if (!bIsOk)
                return false;

            return true;
        }

        /// <summary>
        /// 解析数据
        /// </summary>
        private bool ExplainReceiveData(ref InnerModbusDevice pDevice, byte[] DataSrc, ModbusInfo CurPoll)
        {
            // Any exception, such as a reply too short for the last point or a PointNum outside
            // the range Math.Round accepts, ends decoding early. Points already reached keep their
            // new values and the rest keep their old ones.
            bool bIsConnected = true;
            try
            {
                int iStart = 0;
                // 整理了数据寄存器，使解析方便
                int UnitIndex = CurPoll.startIndex;
                float fMult = 0f;
                eDataType dataType = eDataType.INT32;
                // Each byte order rearranges a point's bytes in DataSrc in place. Binary types end
                // up least significant byte first, as BitConverter reads them on a little-endian
                // machine; BCD types end up most significant byte first, the order in which
                // ExplainData reads their digits.
                switch (pDevice.byteSqueue)
                {
                    case eByteSqueue.高位在前:
                    case eByteSqueue.高字在前:
                        // Registers arrive most significant byte first, so binary values are
                        // reversed whole and BCD bytes are already in digit order. A SHORT
                        // received as 01 2C becomes 2C 01 and reads as 300.
                        while (iStart < DataSrc.Length && UnitIndex < pDevice.m_DataList.Count)
                        {
                            dataType = pDevice.m_DataList[UnitIndex].dataType;
                            fMult = pDevice.m_DataList[UnitIndex].fmult;
                            InnerModbusTemplate pDataItem = pDevice.m_DataList[UnitIndex];
                            // BYTE, DOUBLE and LONG points are not decoded here; their bytes (one
                            // and four registers) are stepped over, so the next point reads its own.
                            if (dataType == eDataType.SHORT || dataType == eDataType.USHORT || dataType == eDataType.WORD)
                            {
                                Array.Reverse(DataSrc, iStart, 2);
                                pDataItem.dCurValue = Math.Round(ExplainData(dataType, DataSrc, iStart, fMult, pDataItem.PointNum), pDataItem.PointNum);
                                iStart += 2;

                            }
                            else if (dataType == eDataType.INT32 || dataType == eDataType.UINT32 || dataType == eDataType.FLOAT)
                            {
                                Array.Reverse(DataSrc, iStart, 4);
                                pDataItem.dCurValue = Math.Round(ExplainData(dataType, DataSrc, iStart, fMult, pDataItem.PointNum), pDataItem.PointNum);
                                iStart += 4;
                            }
                            else if (dataType == eDataType.BCD4 || dataType == eDataType.BCD2_2 || dataType == eDataType.BCD1_3)
                            {

                                pDataItem.dCurValue = Math.Round(ExplainData(dataType, DataSrc, iStart, fMult, pDataItem.PointNum), pDataItem.PointNum);
                                iStart += 2;
                            }
                            else if (dataType == eDataType.BCD6_2 || dataType == eDataType.BCD4_4 || dataType == eDataType.BCD8)
                            {
                                pDataItem.dCurValue = Math.Round(ExplainData(dataType, DataSrc, iStart, fMult, pDataItem.PointNum), pDataItem.PointNum);
                                iStart += 4;
                            }
                            else if (dataType == eDataType.BYTE)
                                iStart += 2;
                            else if (dataType == eDataType.DOUBLE || dataType == eDataType.LONG)
                                iStart += 8;

                            UnitIndex++;
                        }
                        break;
                    case eByteSqueue.低位在前:
                        // Data arrives least significant byte first, so binary values are read as
                        // they are and only BCD bytes are reversed into digit order.
                        while (iStart < DataSrc.Length && UnitIndex < pDevice.m_DataList.Count)
                        {
                            dataType = pDevice.m_DataList[UnitIndex].dataType;
                            fMult = pDevice.m_DataList[UnitIndex].fmult;
                            InnerModbusTemplate pDataItem = pDevice.m_DataList[UnitIndex];
                            if (dataType == eDataType.SHORT || dataType == eDataType.USHORT || dataType == eDataType.WORD)
                            {
                                pDataItem.dCurValue = Math.Round(ExplainData(dataType, DataSrc, iStart, fMult, pDataItem.PointNum), pDataItem.PointNum);
                                iStart += 2;

                            }
                            else if (dataType == eDataType.INT32 || dataType == eDataType.UINT32 || dataType == eDataType.FLOAT)
                            {
                                pDataItem.dCurValue = Math.Round(ExplainData(dataType, DataSrc, iStart, fMult, pDataItem.PointNum), pDataItem.PointNum);
                                iStart += 4;
                            }
                            else if (dataType == eDataType.BCD4 || dataType == eDataType.BCD2_2 || dataType == eDataType.BCD1_3)
                            {
                                Array.Reverse(DataSrc, iStart, 2);
                                pDataItem.dCurValue = Math.Round(ExplainData(dataType, DataSrc, iStart, fMult, pDataItem.PointNum), pDataItem.PointNum);
                                iStart += 2;
                            }
                            else if (dataType == eDataType.BCD6_2 || dataType == eDataType.BCD4_4 || dataType == eDataType.BCD8)
                            {
                                Array.Reverse(DataSrc, iStart, 4);
                                pDataItem.dCurValue = Math.Round(ExplainData(dataType, DataSrc, iStart, fMult, pDataItem.PointNum), pDataItem.PointNum);
                                iStart += 4;
                            }
                            else if (dataType == eDataType.BYTE)
                                iStart += 2;
                            else if (dataType == eDataType.DOUBLE || dataType == eDataType.LONG)
                                iStart += 8;

                            UnitIndex++;
                        }
                        break;
                    case eByteSqueue.低字在前:
                        // Words arrive low word first, each with its most significant byte first.
                        // Reversing inside each word gives least significant byte first for binary
                        // types, so 33 44 11 22 becomes 44 33 22 11 for an INT32 of 0x11223344;
                        // four-byte BCD gets a further whole reversal into digit order.
                        while (iStart < DataSrc.Length && UnitIndex < pDevice.m_DataList.Count)
                        {
                            dataType = pDevice.m_DataList[UnitIndex].dataType;
                            fMult = pDevice.m_DataList[UnitIndex].fmult;
                            InnerModbusTemplate pDataItem = pDevice.m_DataList[UnitIndex];
                            if (dataType == eDataType.SHORT || dataType == eDataType.USHORT || dataType == eDataType.WORD)
                            {
                                Array.Reverse(DataSrc, iStart, 2);
                                pDataItem.dCurValue = Math.Round(ExplainData(dataType, DataSrc, iStart, fMult, pDataItem.PointNum), pDataItem.PointNum);
                                iStart += 2;

                            }
                            else if (dataType == eDataType.INT32 || dataType == eDataType.UINT32 || dataType == eDataType.FLOAT)
                            {
                                for (int i = 0; i < 2; ++i)
                                {
                                    Array.Reverse(DataSrc, iStart + (2 * i), 2);
                                }
                                pDataItem.dCurValue = Math.Round(ExplainData(dataType, DataSrc, iStart, fMult, pDataItem.PointNum), pDataItem.PointNum);
                                iStart += 4;
                            }
                            else if (dataType == eDataType.BCD4 || dataType == eDataType.BCD2_2 || dataType == eDataType.BCD1_3)
                            {
                                pDataItem.dCurValue = Math.Round(ExplainData(dataType, DataSrc, iStart, fMult, pDataItem.PointNum), pDataItem.PointNum);
                                iStart += 2;
                            }
                            else if (dataType == eDataType.BCD6_2 || dataType == eDataType.BCD4_4 || dataType == eDataType.BCD8)
                            {
                                for (int i = 0; i < 2; ++i)
                                {
                                    Array.Reverse(DataSrc, iStart + (2 * i), 2);
                                }
                                Array.Reverse(DataSrc, iStart, 4);
                                pDataItem.dCurValue = Math.Round(ExplainData(dataType, DataSrc, iStart, fMult, pDataItem.PointNum), pDataItem.PointNum);
                                iStart += 4;
                            }
                            else if (dataType == eDataType.BYTE)
                                iStart += 2;
                            else if (dataType == eDataType.DOUBLE || dataType == eDataType.LONG)
                                iStart += 8;

                            UnitIndex++;
                        }
                        break;
                    case eByteSqueue.三四一二:
                        // This undoes the 三四一二 encoding. For a 32-bit value, wire bytes 22 11 44
                        // 33 are swapped inside each word to 11 22 33 44 and then reversed to 44
                        // 33 22 11; four-byte BCD stops after the first step, already in digit
                        // order. Two-byte binary values are read least significant byte first, and
                        // two-byte BCD is reversed.
                        while (iStart < DataSrc.Length && UnitIndex < pDevice.m_DataList.Count)
                        {
                            dataType = pDevice.m_DataList[UnitIndex].dataType;
                            fMult = pDevice.m_DataList[UnitIndex].fmult;
                            InnerModbusTemplate pDataItem = pDevice.m_DataList[UnitIndex];
                            if (dataType == eDataType.SHORT || dataType == eDataType.USHORT || dataType == eDataType.WORD)
                            {
                                pDataItem.dCurValue = Math.Round(ExplainData(dataType, DataSrc, iStart, fMult, pDataItem.PointNum), pDataItem.PointNum);
                                iStart += 2;

                            }
                            else if (dataType == eDataType.INT32 || dataType == eDataType.UINT32 || dataType == eDataType.FLOAT)
                            {
                                for (int i = 0; i < 2; ++i)
                                {
                                    Array.Reverse(DataSrc, iStart + (2 * i), 2);
                                }
                                Array.Reverse(DataSrc, iStart, 4);
                                pDataItem.dCurValue = Math.Round(ExplainData(dataType, DataSrc, iStart, fMult, pDataItem.PointNum), pDataItem.PointNum);
                                iStart += 4;
                            }
                            else if (dataType == eDataType.BCD4 || dataType == eDataType.BCD2_2 || dataType == eDataType.BCD1_3)
                            {
                                Array.Reverse(DataSrc, iStart, 2);
                                pDataItem.dCurValue = Math.Round(ExplainData(dataType, DataSrc, iStart, fMult, pDataItem.PointNum), pDataItem.PointNum);
                                iStart += 2;
                            }
                            else if (dataType == eDataType.BCD6_2 || dataType == eDataType.BCD4_4 || dataType == eDataType.BCD8)
                            {
                                for (int i = 0; i < 2; ++i)
                                {
                                    Array.Reverse(DataSrc, iStart + (2 * i), 2);
                                }
                                pDataItem.dCurValue = Math.Round(ExplainData(dataType, DataSrc, iStart, fMult, pDataItem.PointNum), pDataItem.PointNum);
                                iStart += 4;
                            }
                            else if (dataType == eDataType.BYTE)
                                iStart += 2;
                            else if (dataType == eDataType.DOUBLE || dataType == eDataType.LONG)
                                iStart += 8;

                            UnitIndex++;
                        }
                        break;
                    default:
                        // Any other byte order is decoded the same way as 高位在前.
                        while (iStart < DataSrc.Length && UnitIndex < pDevice.m_DataList.Count)
                        {
                            dataType = pDevice.m_DataList[UnitIndex].dataType;
                            fMult = pDevice.m_DataList[UnitIndex].fmult;
                            InnerModbusTemplate pDataItem = pDevice.m_DataList[UnitIndex];
                            if (dataType == eDataType.SHORT || dataType == eDataType.USHORT || dataType == eDataType.WORD)
                            {
                                Array.Reverse(DataSrc, iStart, 2);
                                pDataItem.dCurValue = Math.Round(ExplainData(dataType, DataSrc, iStart, fMult, pDataItem.PointNum), pDataItem.PointNum);
                                iStart += 2;

                            }
                            else if (dataType == eDataType.INT32 || dataType == eDataType.UINT32 || dataType == eDataType.FLOAT)
                            {
                                Array.Reverse(DataSrc, iStart, 4);
                                pDataItem.dCurValue = Math.Round(ExplainData(dataType, DataSrc, iStart, fMult, pDataItem.PointNum), pDataItem.PointNum);
                                iStart += 4;
                            }
                            else if (dataType == eDataType.BCD4 || dataType == eDataType.BCD2_2 || dataType == eDataType.BCD1_3)
                            {
                                pDataItem.dCurValue = Math.Round(ExplainData(dataType, DataSrc, iStart, fMult, pDataItem.PointNum), pDataItem.PointNum);
                                iStart += 2;
                            }
                            else if (dataType == eDataType.BCD6_2 || dataType == eDataType.BCD4_4 || dataType == eDataType.BCD8)
                            {
                                pDataItem.dCurValue = Math.Round(ExplainData(dataType, DataSrc, iStart, fMult, pDataItem.PointNum), pDataItem.PointNum);
                                iStart += 4;
                            }
                            else if (dataType == eDataType.BYTE)
                                iStart += 2;
                            else if (dataType == eDataType.DOUBLE || dataType == eDataType.LONG)
                                iStart += 8;

                            UnitIndex++;
                        }
                        break;
                }
                return bIsConnected;
            }
            catch
            {
                return bIsConnected;
            }

        }
        /// <summary>
        /// 解析数据
        /// </summary>
        private double ExplainData(eDataType DataType, byte[] DataSrc, int startIndex, double Multiple,int PointNum)
        {
            // Each case swallows its own exception, so bytes that cannot be read or parsed give 0,
            // and the caller cannot tell that 0 from a real reading.
            double returnValue = 0;
            // A multiplier below 1 is first rounded to PointNum decimals, and to at least 6, which
            // drops the float's error without losing digits. For example, 0.1f gives 0.1 and 0.01
            // stays 0.01 with PointNum 1.
            if (Multiple < 1)
            {
                Multiple = Math.Round(Multiple, Math.Max(PointNum, 6));
            }
            switch (DataType)
            {
                case eDataType.SHORT:
                    {
                        try
                        {
                            // The raw integer is multiplied by Multiple; a SHORT of 300 with
                            // Multiple 0.1 gives about 30, which the caller rounds to PointNum
                            // decimals.
                            returnValue = BitConverter.ToInt16(DataSrc, startIndex) * Multiple;
                        }
                        catch
                        {

                        }
                    }
                    break;
                case eDataType.INT32:
                    {
                        try
                        {
                            returnValue = BitConverter.ToInt32(DataSrc, startIndex) * Multiple ;
                        }
                        catch
                        {

                        }
                    }
                    break;
                case eDataType.WORD:
                case eDataType.USHORT:
                    {
                        try
                        {
                            returnValue = BitConverter.ToUInt16(DataSrc, startIndex) * Multiple;
                        }
                        catch
                        {

                        }
                    }
                    break;
                case eDataType.UINT32:
                    {
                        try
                        {
                            returnValue = BitConverter.ToUInt32(DataSrc, startIndex) * Multiple;
                        }
                        catch
                        {

                        }
                    }
                    break;
                case eDataType.FLOAT:
                    {
                        try
                        {
                            // The small offset added to FLOAT, DOUBLE and fractional BCD results
                            // lifts a value sitting just under a rounding boundary over it before
                            // the caller's Math.Round: a reading of 0.4999995 becomes 0.5000005,
                            // which rounds to 1 with 0 decimals instead of 0.
                            returnValue = BitConverter.ToSingle(DataSrc, startIndex) * Multiple + 0.000001;
                        }
                        catch
                        {

                        }
                    }
                    break;
                case eDataType.DOUBLE:
                    {
                        try
                        {
                            returnValue = BitConverter.ToDouble(DataSrc, startIndex) * Multiple + 0.00000001;
                        }
                        catch
                        {

                        }
                    }
                    break;
                case eDataType.BCD8:
                case eDataType.BCD6_2:
                case eDataType.BCD4_4:
                    {
                        try
                        {
                            // BCD bytes are printed as hex pairs and parsed back as a decimal
                            // number, so each nibble becomes one digit. Bytes 00 00 12 34 give the
                            // text 00001234 and the number 1234; BCD6_2 scales it to 12.34 and
                            // BCD4_4 to 0.1234 before Multiple is applied. A nibble above 9 puts a
                            // letter in the text, so int.Parse throws and the result stays 0.
                            StringBuilder sb = new StringBuilder();
                            for (int i = startIndex; i < startIndex + 4; i++)
                            {
                                sb.Append(DataSrc[i].ToString("X2"));

                            }
                            int data = int.Parse(sb.ToString());
                            if ((eDataType.BCD6_2 == DataType))
                            {
                                returnValue = data * 0.01 * Multiple + 0.000001;
                            }
                            else if (eDataType.BCD4_4 == DataType)
                            {
                                returnValue = data * 0.0001 * Multiple + 0.000001;
                            }
                            else if (eDataType.BCD8 == DataType)
                            {
                                returnValue = data * Multiple;
                            }
                        }
                        catch
                        {

                        }
                    }
                    break;
                case eDataType.BCD4:
                case eDataType.BCD2_2:
                case eDataType.BCD1_3:
                    {
                        try
                        {
                            // The two-byte forms work the same way: bytes 12 34 give 1234, which
                            // BCD4 reads as 1234, BCD2_2 as 12.34 and BCD1_3 as 1.234, each then
                            // multiplied by Multiple.
                            StringBuilder sb = new StringBuilder();
                            for (int i = startIndex; i < startIndex + 2; i++)
                            {
                                sb.Append(DataSrc[i].ToString("X2"));

                            }
                            int data = int.Parse(sb.ToString());
                            if (eDataType.BCD2_2 == DataType)
                            {
                                returnValue = data * 0.01 * Multiple + 0.000001;
                            }
                            else if (eDataType.BCD1_3 == DataType)
                            {
                                returnValue = data * 0.001 * Multiple + 0.000001;
                            }
                            else if (eDataType.BCD4 == DataType)
                            {
                                returnValue = data * Multiple;
                            }
                        }
                        catch
                        {

                        }
                    }
                    break;
                default:
                    {
                        try
                        {
                            // Types without a case, LONG and BYTE among them, are read as an
                            // unsigned 16-bit value. Here the offset is added before the
                            // multiplication, so it is scaled along with the value.
                            returnValue = (BitConverter.ToUInt16(DataSrc, startIndex) + 0.000001) * Multiple;
                        }
                        catch
                        {

                        }
                    }
                    break;
            }

            return returnValue;
        }


        // 发送索引
        private int m_iSendIndex = 0;
        //发送信息
        private List<ModbusInfo> m_SndFrame = new List<ModbusInfo>();
        // 要发送数据
        public byte[] m_bDataToSend;
    }
}
