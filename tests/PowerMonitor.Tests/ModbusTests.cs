/*
 * Tests of the Modbus library parts: RTU frames and their checks (Modbus, Check), InnerModbusPro's
 * poll frames, reply decoding in every byte order and write frames (against the device stand-in
 * in stubs/ModbusDevice), and the frame window ShowComunication.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using ModbusDevice;
using PowerMonitor.BaseCtrl;
using PowerMonitor.Common;
using PowerMonitor.ModbusDev;
using Xunit;

namespace PowerMonitor.Tests
{
    public class ModbusTests
    {
        private static byte[] Hex(string text)
        {
            return text == null ? null : text.Split(' ').Select(h => Convert.ToByte(h, 16)).ToArray();
        }

        private static string Hex(byte[] bytes)
        {
            return bytes == null ? null : string.Join(" ", bytes.Select(b => b.ToString("X2")));
        }

        [Theory]
        [InlineData(3, 0, 10, null, "01 03 00 00 00 0A C5 CD")]
        [InlineData(6, 1, 1, "34 12", "01 06 00 01 12 34 D5 7D")]
        [InlineData(16, 1, 2, "00 0A 01 02", "01 10 00 01 00 02 04 00 0A 01 02 92 30")]
        [InlineData(16, 1, 2, "00 0A", null)]
        [InlineData(6, 1, 1, "34", null)]
        [InlineData(4, 0, 1, null, null)]
        public void MakeSendFrame_BuildsRequestsAndRefusesBadOnes(byte function, ushort register, ushort count, string data, string expected)
        {
            ModbusInfo info = new ModbusInfo { DevAddr = 1, FunCode = function, RegAddr = register, RegNum = count, WriteData = Hex(data) };
            Assert.Equal(expected != null, Modbus.MakeSendFrame(ref info));
            Assert.Equal(expected, Hex(info.SendADU));
        }

        private const string Read = "01 03 00 00 00 01 84 0A";
        private const string Write6 = "01 06 00 01 12 34 D5 7D";

        [Theory]
        [InlineData(3, Read, "01 03 02 00 0A 38 43", Modbus.MB_NO_ERROR)]
        [InlineData(3, Read, "01 03 02 00", Modbus.MB_LEN_ERROR)]
        [InlineData(3, Read, "02 03 02 00 0A 38 43", Modbus.MB_ADDR_ERROR)]
        [InlineData(3, Read, "01 04 02 00 0A 38 43", Modbus.MB_FUN_ERROR)]
        [InlineData(3, Read, "01 03 02 00 0A 38 44", Modbus.MB_CRC16_ERROR)]
        [InlineData(3, Read, "01 03 04 00 0A D8 42", Modbus.MB_LEN_ERROR)]
        [InlineData(3, Read, "01 83 02 C0 F1", Modbus.MB_FRAME_ERROR)]
        [InlineData(1, "01 01 00 00 00 01 FD CA", "01 81 01 81 90", Modbus.MB_FRAME_ERROR)]
        [InlineData(3, Read, null, Modbus.MB_FRAME_ERROR)]
        [InlineData(6, Write6, Write6, Modbus.MB_NO_ERROR)]
        [InlineData(6, Write6, "01 06 00 01 12 35 14 BD", Modbus.MB_FRAME_ERROR)]
        [InlineData(16, "01 10 00 01 00 02 04 00 0A 01 02 92 30", "01 10 00 01 00 02 10 08", Modbus.MB_NO_ERROR)]
        public void CheckRecFrame_JudgesReplies(byte function, string sent, string received, ushort expected)
        {
            ModbusInfo info = new ModbusInfo { DevAddr = 1, FunCode = function, SendADU = Hex(sent), RecADU = Hex(received) };
            Assert.Equal(expected, Modbus.CheckRecFrame(ref info));
        }

        [Theory]
        [InlineData("Sum", "01 02 03 FF", 4, 0x05)]
        [InlineData("Sum", "01 02 03 FF", 9, 0x05)]
        [InlineData("XOR", "01 02 03 FF", 3, 0x00)]
        [InlineData("XOR", "01 02 03 FF", 4, 0xFF)]
        [InlineData("LRC", "01 02", 2, 0xFD)]
        [InlineData("CRC16", "01 03 00 00 00 0A", 6, 0xCDC5)]
        [InlineData("CRC16", "01 03 00 00 00 0A", 99, 0xCDC5)]
        [InlineData("GetCRC16", "01 03 00 00 00 0A 00 00", 0, 0xCDC5)]
        public void CheckSums(string kind, string data, int length, int expected)
        {
            byte[] bytes = Hex(data);
            int actual = kind == "Sum" ? Check.CheckSum(bytes, length)
                : kind == "XOR" ? Check.CheckXOR(bytes, length)
                : kind == "LRC" ? Check.CheckLRC(bytes, length)
                : kind == "CRC16" ? Check.CheckCRC16(bytes, length)
                : Modbus.GetCRC16(bytes);
            Assert.Equal(expected, actual);
        }

        private static InnerModbusTemplate Point(eDataType type, ushort register, byte function = 3, float mult = 1, int decimals = 0)
        {
            return new InnerModbusTemplate { dataType = type, usRegAddr = register, bFunCode = function, fmult = mult, PointNum = decimals };
        }

        [Fact]
        public void PollFrames_JoinContiguousPointsAndSplitOnGapOrFunction()
        {
            InnerModbusPro pro = new InnerModbusPro();
            InnerModbusDevice device = new InnerModbusDevice { bAddr = 5 };
            Assert.False(pro.InitSendFrame(ref device));
            device.m_DataList.AddRange(new[]
            {
                Point(eDataType.FLOAT, 100), Point(eDataType.SHORT, 102),   // one frame: 100, 3 registers
                Point(eDataType.INT32, 110),                                // a gap: 110, 2 registers
                Point(eDataType.SHORT, 112, 4)                              // function 4: its own frame
            });
            Assert.True(pro.InitSendFrame(ref device));
            var sent = new List<string>();
            for (int i = 0; i < 4; i++)
            {
                sent.Add(pro.MakeSendData(ref device) ? Hex(pro.m_bDataToSend) : "refused");
            }
            // MakeSendFrame has no function 4, so that frame is skipped and the cycle starts again.
            Assert.Equal(new[] { "05 03 00 64 00 03 45 90", "05 03 00 6E 00 02 A4 52", "refused", "05 03 00 64 00 03 45 90" }, sent);
        }

        [Theory]
        [InlineData(eByteSqueue.高位在前, "11 22 33 44")]
        [InlineData(eByteSqueue.高字在前, "11 22 33 44")]
        [InlineData(eByteSqueue.低位在前, "44 33 22 11")]
        [InlineData(eByteSqueue.低字在前, "33 44 11 22")]
        [InlineData(eByteSqueue.三四一二, "22 11 44 33")]
        public void WrittenPointsAreReadBackInEveryByteOrder(eByteSqueue order, string int32OnWire)
        {
            InnerModbusPro pro = new InnerModbusPro();
            RtuDevice standIn = new RtuDevice(7, 18);
            InnerModbusDevice device = new InnerModbusDevice { bAddr = 7, byteSqueue = order };
            device.m_DataList.AddRange(new[]
            {
                Point(eDataType.INT32, 0), Point(eDataType.SHORT, 2), Point(eDataType.USHORT, 3, mult: 0.1f, decimals: 1),
                Point(eDataType.FLOAT, 4, decimals: 2), Point(eDataType.UINT32, 6), Point(eDataType.BCD4, 8),
                Point(eDataType.BCD2_2, 9, decimals: 2), Point(eDataType.BCD8, 10),
                Point(eDataType.BYTE, 12), Point(eDataType.LONG, 13), Point(eDataType.SHORT, 17, mult: 0.01f, decimals: 1)
            });
            double[] values = { 0x11223344, -1234, 230.5, 12.25, 4000000000, 1234, 12.5, 12345678, 7, 5, 123.4 };

            // Write every point with function 16 (one frame of 18 registers), as a host writes set values.
            var writes = device.m_DataList.Select((p, i) => new DevDataItem
            {
                ItemId = i, dataType = p.dataType, usRegAddr = p.usRegAddr, bFunCode = 16, fmult = p.fmult, dWriteValue = values[i]
            }).ToList();
            ModbusInfo write = pro.GetSendFrame(7, writes, order).Single();
            Assert.True(pro.DealReceiveData(standIn.Answer(write.SendADU), ref device, write));
            Assert.Equal(int32OnWire, Hex(new[] { standIn.Registers[0] >> 8, standIn.Registers[0], standIn.Registers[1] >> 8, standIn.Registers[1] }.Select(b => (byte)b).ToArray()));

            // Poll them back (one frame of function 3) and decode the reply into the device's points.
            Assert.True(pro.InitSendFrame(ref device));
            Assert.True(pro.MakeSendData(ref device));
            Assert.True(pro.DealReceiveData(standIn.Answer(pro.m_bDataToSend), ref device, null));
            for (int i = 0; i < values.Length; i++)
            {
                // BYTE and LONG points are not decoded, only stepped over.
                if (i == 8 || i == 9) continue;
                Assert.Equal(values[i], device.GetDataItem(i).dCurValue, 6);
            }
        }

        [Fact]
        public void WriteFramesWithAValueThatCannotBeEncodedAreRefusedNotThrown()
        {
            // GetBytesFromData has no encoding for WORD: its frame's data falls short and no request is built.
            InnerModbusPro pro = new InnerModbusPro();
            var items = new List<DevDataItem>
            {
                new DevDataItem { ItemId = 0, dataType = eDataType.WORD, usRegAddr = 0, bFunCode = 16, fmult = 1, dWriteValue = 5 },
                new DevDataItem { ItemId = 1, dataType = eDataType.SHORT, usRegAddr = 1, bFunCode = 16, fmult = 1, dWriteValue = 6 },
                new DevDataItem { ItemId = 2, dataType = eDataType.WORD, usRegAddr = 9, bFunCode = 6, fmult = 1, dWriteValue = 5 }
            };
            List<ModbusInfo> frames = pro.GetSendFrame(7, items, eByteSqueue.高位在前);
            Assert.Equal(2, frames.Count);
            Assert.All(frames, f => Assert.Null(f.SendADU));
        }

        private static T Find<T>(Control parent) where T : Control
        {
            foreach (Control child in parent.Controls)
            {
                T found = child as T ?? Find<T>(child);
                if (found != null) return found;
            }
            return null;
        }

        private static msgInfo Frame(int device, eMsgType type, string bytes)
        {
            return new msgInfo { chlId = 3, devId = device, msgType = type, sendtime = DateTime.Now, msgBytes = Hex(bytes) };
        }

        [Fact]
        public void ShowComunication_ShowsFramesOfTheSelectedDevice_FreezesAndClears()
        {
            AppMain.ChlList.Clear();
            InnerModbusChannel channel = new InnerModbusChannel();
            channel.baseChlPara.ChannelName = "串口1";
            channel.baseChlPara.ChannelId = 3;   // an id that is not the channel's index
            channel.m_DeviceList.Add(new InnerModbusDevice { m_DevId = 1, m_DevName = "电能表" });
            channel.m_DeviceList.Add(new InnerModbusDevice { m_DevId = 2, m_DevName = "温控器" });
            AppMain.ChlList.Add(channel);
            using (ShowComunication form = new ShowComunication())
            {
                form.Show();
                TreeView tree = Find<TreeView>(form);
                DataGridView grid = Find<DataGridView>(form);
                TreeNode channelNode = tree.Nodes[0].Nodes[0];
                Assert.Equal("串口1", channelNode.Text);
                Assert.Equal(new[] { "电能表", "温控器" }, channelNode.Nodes.Cast<TreeNode>().Select(n => n.Text));
                Assert.Equal(1, form.IDevId);   // the first device is selected

                form.DisplayTxRxMsg(Frame(1, eMsgType.msgSend, "01 03"));
                form.DisplayTxRxMsg(Frame(2, eMsgType.msgSend, "02 03"));
                Assert.Equal(1, grid.Rows.Count - 1);
                Assert.Equal("C03_D01发送", grid.Rows[0].Cells[0].Value);
                Assert.Equal("01  03  ", grid.Rows[0].Cells[2].Value);

                ToolStripItem freeze = grid.ContextMenuStrip.Items[0], clear = grid.ContextMenuStrip.Items[1];
                freeze.PerformClick();
                form.DisplayTxRxMsg(Frame(1, eMsgType.msgReceiveOK, "01 03 00"));
                Assert.Equal(1, grid.Rows.Count - 1);
                freeze.PerformClick();
                form.DisplayTxRxMsg(Frame(1, eMsgType.msgReceiveOK, "01 03 00"));
                Assert.Equal(2, grid.Rows.Count - 1);
                Assert.Equal("C03_D01接收", grid.Rows[1].Cells[0].Value);

                clear.PerformClick();
                form.DisplayTxRxMsg(Frame(1, eMsgType.msgSend, "01 06"));
                Assert.Equal(1, grid.Rows.Count - 1);

                tree.SelectedNode = channelNode.Nodes[1];
                Assert.Equal(2, form.IDevId);
                form.DisplayTxRxMsg(Frame(2, eMsgType.msgSend, "02 03"));
                Assert.Equal("C03_D02发送", grid.Rows[0].Cells[0].Value);
                Assert.Equal(1, grid.Rows.Count - 1);
            }
        }
    }
}
