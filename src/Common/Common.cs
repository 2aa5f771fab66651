/*
 * Builds Modbus RTU request frames and checks the replies against them. A caller fills a
 * ModbusInfo with the slave address, function code, register range and any write data, then calls
 * MakeSendFrame, which stores the finished frame with its CRC in SendADU. After the frame is sent,
 * the caller puts the raw reply into RecADU and calls CheckRecFrame, which compares the reply with
 * the request and returns one of the MB_ status codes. Static locks keep frame building and reply
 * checking to one thread at a time each, across all callers.
 */
using System;
using System.Threading;
using System.IO.Ports;

namespace PowerMonitor.Common
{
    /// <summary>
    /// Modbus数据帧类
    /// </summary>
    public class ModbusInfo
    {
        //目标设备ID
        public int DevId;
        //设备地址
        public byte DevAddr;
        //功能码
        public byte FunCode;
        //发送地址
        public ushort RegAddr;
        //发送寄存器数量
        public ushort RegNum;
        //请求位置
        public int startIndex;
        /// <summary>
        /// 功能码16时，发送数据
        /// </summary>
        public byte[] WriteData;
        /// <summary>
        /// 发送数据
        /// </summary>
        public byte[] SendADU;
        /// <summary>
        /// 接收数据
        /// </summary>
        public byte[] RecADU;

        /// <summary>
        /// The defaults describe a read of one holding register (function 3) at address 0 on slave
        /// 1.
        /// </summary>
        public ModbusInfo()
        {
            DevId = 0;
            DevAddr = 1;
            FunCode = 3;
            RegAddr = 0;
            RegNum = 1;
            startIndex = 0;
            WriteData = null;
            SendADU = null;
            RecADU = null;
        }
    }

    /// <summary>
    /// Modbus通讯类
    /// </summary>
    public class Modbus
    {
        private static object ProSend = new object();
        private static object ProRec = new object();
        private static object stcProRec = new object();

        /// <summary>
        /// The codes are distinct powers of two, but CheckRecFrame returns only one of them for
        /// each reply.
        /// </summary>
        public const ushort MB_NO_ERROR = 0;
        public const ushort MB_ADDR_ERROR = 1;
        public const ushort MB_FUN_ERROR = 2;
        public const ushort MB_CRC16_ERROR = 4;
        public const ushort MB_FRAME_ERROR = 8;
        public const ushort MB_LEN_ERROR = 16;
        public const ushort COMPORT_NOT_OPEN = 0xFFFF;

        public Modbus()
        {
        }

        /// <summary>
        /// 计算Crc16校验码
        /// </summary>
        /// <param name="Datain"></param>
        /// <returns></returns>
        public static ushort GetCRC16(byte[] Datain)
        {
            // CRC-16/MODBUS: the start value is 0xFFFF and 0xA001 is the reflected form of
            // polynomial 0x8005.
            UInt16 Value = 0xffff;
            int i;
            // The last two bytes are skipped because they are the CRC slots, so an 8-byte frame is
            // checked over its first 6 bytes.
            for (i = 0; i < Datain.Length - 2; i++)
            {
                Value = (UInt16)(Value ^ Datain[i]);
                for (int j = 0; j < 8; j++)
                {
                    if ((Value & 0x0001) == 1)
                    {
                        Value = (UInt16)((Value >> 1) ^ 0xA001);
                    }
                    else
                    {
                        Value = (UInt16)(Value >> 1);
                    }
                }
            }
            return Value;
        }

        /// <summary>
        /// 校验CRC
        /// </summary>
        /// <param name="pbyInBuf"></param>
        /// <returns></returns>
        static bool CheckCRC(byte[] pbyInBuf)
        {
            UInt16 uwCRC;
            if (pbyInBuf.Length > 2)
            {
                // The received CRC is read in the host's byte order, which matches the
                // low-byte-first order on the wire only on a little-endian host.
                uwCRC = BitConverter.ToUInt16(pbyInBuf, pbyInBuf.Length - 2);
            }
            else
            {
                return false;
            }
            if (uwCRC == Modbus.GetCRC16(pbyInBuf))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// 制作发送Modbus数据包
        /// </summary>
        /// <param name="SndMb"></param>
        /// <returns></returns>
        public static bool MakeSendFrame(ref ModbusInfo SndMb)
        {
            byte[] pbyFrame = null;
            ushort Pos = 0;
            // If another thread holds the lock for more than 100 ms, no frame is built and false
            // is returned.
            if (!Monitor.TryEnter(ProSend, 100)) return false;
            if (SndMb == null)
            {
                Monitor.Exit(ProSend);
                throw new NullReferenceException();
            }
            try
            {
                switch (SndMb.FunCode)
                {
                    case 3: //读取多个保持寄存器值
                        // Read frame layout: address, function, start high and low, count high and
                        // low, then CRC low and high.
                        pbyFrame = new byte[8];
                        pbyFrame[2] = (byte)(SndMb.RegAddr >> 8);
                        pbyFrame[3] = (byte)(SndMb.RegAddr & 0xFF);
                        pbyFrame[4] = (byte)(SndMb.RegNum >> 8);
                        pbyFrame[5] = (byte)(SndMb.RegNum & 0xFF);
                        Pos = 6;
                        break;
                    case 5: //写单个线圈
                    case 6: //写单个寄存器
                        pbyFrame = new byte[8];
                        if (SndMb.WriteData == null || SndMb.WriteData.Length < 2) return false;
                        pbyFrame[2] = (byte)(SndMb.RegAddr >> 8);
                        pbyFrame[3] = (byte)(SndMb.RegAddr & 0xFF);
                        // WriteData holds the value low byte first and is swapped here into Modbus
                        // order, so 0x1234 given as {0x34,0x12} is sent as 0x12,0x34.
                        pbyFrame[4] = SndMb.WriteData[1];
                        pbyFrame[5] = SndMb.WriteData[0];
                        Pos = 6;
                        break;
                    case 16://写多个寄存器
                        // Each register needs exactly two data bytes; for example, RegNum 2 needs
                        // 4 bytes, giving a 13-byte frame with the CRC at bytes 11 and 12.
                        if (SndMb.WriteData == null || SndMb.WriteData.Length != SndMb.RegNum * 2)
                        {
                            return false;
                        }
                        // 7 header bytes (address, function, start, quantity, byte count), then
                        // the data, then 2 CRC bytes.
                        pbyFrame = new byte[SndMb.WriteData.Length + 9];
                        pbyFrame[2] = (byte)(SndMb.RegAddr >> 8);
                        pbyFrame[3] = (byte)(SndMb.RegAddr & 0xFF);
                        pbyFrame[4] = (byte)(SndMb.RegNum >> 8);
                        pbyFrame[5] = (byte)(SndMb.RegNum & 0xFF);
                        // The byte count is truncated to one byte, so it is only correct when
                        // RegNum is 127 or less.
                        pbyFrame[6] = (byte)(SndMb.RegNum * 2);
                        for (int i = 0; i < SndMb.WriteData.Length; i++)
                        {
                            // The data is copied as is, so each register must already be high byte
                            // first.
                            pbyFrame[7 + i] = SndMb.WriteData[i];
                        }
                        Pos = (ushort)(SndMb.WriteData.Length + 7);
                        break;
                    default:
                        pbyFrame = new byte[2];
                        Pos = 0;
                        break;
                }
                pbyFrame[0] = SndMb.DevAddr;
                pbyFrame[1] = SndMb.FunCode;
                // Unsupported function codes leave Pos at 0 and return false, with no CRC and no
                // SendADU.
                if (Pos == 0) return false;
                ushort CRCvalue = Modbus.GetCRC16(pbyFrame); //CRC校验位
                // Modbus sends the CRC low byte first.
                pbyFrame[Pos] = (byte)(CRCvalue & 0xFF);
                pbyFrame[Pos + 1] = (byte)(CRCvalue >> 8);
                SndMb.SendADU = pbyFrame;
                return true;
            }
            finally
            {
                Monitor.Exit(ProSend);
            }
        }


        /// <summary>
        /// 验证返回数据的正确性
        /// </summary>
        /// <param name="ModData"></param>
        /// <returns></returns>
        public static ushort CheckRecFrame(ref ModbusInfo ModData)
        {
            // A busy lock after 200 ms is reported as MB_FRAME_ERROR, the same code returned for a
            // malformed reply.
            if (!Monitor.TryEnter(ProRec, 200)) return MB_FRAME_ERROR;
            if (ModData == null || ModData.SendADU == null || ModData.RecADU == null)
            {
                Monitor.Exit(ProRec);
                return MB_FRAME_ERROR;
            }
            byte[] CheckData = ModData.RecADU;
            ushort CheckLen = (ushort)ModData.RecADU.Length;
            try
            {
                // 5 bytes is the shortest valid reply: address, function, exception code and two
                // CRC bytes.
                if (CheckData.Length < 5 || CheckLen < 5)
                {
                    return MB_LEN_ERROR;
                }
                if (ModData.DevAddr != CheckData[0])
                {
                    return MB_ADDR_ERROR;
                }
                // The reply may echo the function code, or carry it with 0x80 added when the slave
                // returns an exception.
                if (ModData.FunCode != CheckData[1] && ModData.FunCode != CheckData[1] - 0x80)
                {
                    return MB_FUN_ERROR;
                }
                if (!Modbus.CheckCRC(CheckData))
                {
                    return MB_CRC16_ERROR;
                }
                // An exception reply that passed the CRC check still counts as failed and returns
                // MB_FRAME_ERROR.
                if (CheckData[1] >= 0x80) //如果是0x80以上报文
                {
                    return MB_FRAME_ERROR;
                }
                switch (ModData.FunCode)
                {
                    case 0x01:
                    case 0x02:
                    case 0x0F:
                        // Coil and input reads and multi-coil writes are accepted without any
                        // length check.
                        return MB_NO_ERROR;
                    case 0x03:
                    case 0x04:
                        // Address, function, byte count and two CRC bytes add 5 to the byte count,
                        // so reading 2 registers (byte count 4) gives a 9-byte reply.
                        if (CheckLen == CheckData[2] + 5) //如果正确的请求报文返回，则校验正确！
                        {
                            return MB_NO_ERROR;
                        }
                        else
                        {
                            return MB_LEN_ERROR;
                        }
                    case 0x05:
                    case 0x06:
                        if (CheckLen != 8)
                        {
                            return MB_LEN_ERROR;
                        }
                        // A single write is echoed back, so the value bytes must match the
                        // request. The register address bytes are not compared.
                        if (CheckData[4] == ModData.SendADU[4] && CheckData[5] == ModData.SendADU[5])
                        {
                            return MB_NO_ERROR;
                        }
                        else
                        {
                            return MB_FRAME_ERROR;
                        }
                    case 0x10:
                        // A multi-register write reply is address, function, start, quantity and
                        // CRC: 8 bytes.
                        if (CheckLen == 8)
                        {
                            return MB_NO_ERROR;
                        }
                        else
                        {
                            return MB_LEN_ERROR;
                        }
                    default:
                        return MB_FUN_ERROR;
                }
            }
            finally
            {
                Monitor.Exit(ProRec);
            }
        }
    }
}
