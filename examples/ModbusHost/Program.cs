/*
 * Example host for the Modbus dialogs: it does the part of the missing host program that the
 * dialogs rely on, and no more. It puts one channel with one device and four points into
 * AppMain.ChlList, polls the device stand-in (stubs/ModbusDevice) through InnerModbusPro and
 * Modbus every 500 ms, puts each request and reply into AppMain.msgQueue, prints the decoded
 * point values when they change, and opens the frame window (ShowComunication) as a plain form.
 * With the argument "upgrade" it opens the upgrade window (Upgrader) instead.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using ModbusDevice;
using PowerMonitor;
using PowerMonitor.BaseCtrl;
using PowerMonitor.ModbusDev;

namespace ModbusHost
{
    static class Program
    {
        private static readonly InnerModbusPro _protocol = new InnerModbusPro();
        private static readonly RtuDevice _standIn = new RtuDevice(1, 32);
        private static InnerModbusChannel _channel;
        private static InnerModbusDevice _device;
        private static string _lastValues = "";

        [STAThread]
        static void Main(string[] args)
        {
            if (args.Length > 0 && args[0] == "upgrade")
            {
                Application.Run(new PowerMonitor.Upgrade.Upgrader());
                return;
            }
            _channel = new InnerModbusChannel();
            _channel.baseChlPara.ChannelId = 1;
            _channel.baseChlPara.ChannelName = "串口1";
            _device = new InnerModbusDevice { m_DevId = 1, m_DevName = "电能表", bAddr = 1, byteSqueue = eByteSqueue.高位在前 };
            AddPoint("电压", eDataType.FLOAT, 0, 1f, 1);
            AddPoint("电流", eDataType.SHORT, 2, 0.01f, 2);
            AddPoint("电能", eDataType.UINT32, 3, 0.1f, 1);
            AddPoint("状态字", eDataType.BCD4, 10, 1f, 0);
            _channel.m_DeviceList.Add(_device);
            AppMain.ChlList.Add(_channel);

            // The device's registers, high byte first: 230.5f, 512 (5.12 A), 74565 (7456.5 kWh), BCD 0101.
            _standIn.Registers[0] = 0x4366;
            _standIn.Registers[1] = 0x8000;
            _standIn.Registers[2] = 512;
            _standIn.Registers[3] = 0x0001;
            _standIn.Registers[4] = 0x2345;
            _standIn.Registers[10] = 0x0101;

            _protocol.InitSendFrame(ref _device);
            Timer poll = new Timer { Interval = 500 };
            poll.Tick += delegate { Poll(); };
            poll.Start();
            Application.Run(new ShowComunication());
        }

        private static void AddPoint(string name, eDataType type, ushort register, float mult, int decimals)
        {
            _device.m_DataList.Add(new InnerModbusTemplate
            {
                ItemId = _device.m_DataList.Count, strName = name, strFormat = "F" + decimals,
                dataType = type, usRegAddr = register, fmult = mult, PointNum = decimals
            });
        }

        /// <summary>Sends the next poll frame to the device and hands its reply to the protocol.</summary>
        private static void Poll()
        {
            if (!_protocol.MakeSendData(ref _device))
            {
                return;
            }
            DateTime sent = DateTime.Now;
            QueueFrame(eMsgType.msgSend, _protocol.m_bDataToSend, sent, 0);
            byte[] reply = _standIn.Answer(_protocol.m_bDataToSend);
            int elapse = (int)(DateTime.Now - sent).TotalMilliseconds;
            bool ok = reply != null && _protocol.DealReceiveData(reply, ref _device, null);
            _device.isConnected = ok;
            _device.isWorking = ok;
            QueueFrame(ok ? eMsgType.msgReceiveOK : eMsgType.msgReceiveFail, reply, sent, elapse);

            string values = string.Join("  ", _device.m_DataList.Select(p => p.strName + "=" + p.dCurValue.ToString(p.strFormat)));
            if (values != _lastValues)
            {
                Console.WriteLine(values);
                _lastValues = values;
            }
        }

        private static void QueueFrame(eMsgType type, byte[] frame, DateTime sent, int elapse)
        {
            AppMain.msgQueue.Enqueue(new msgInfo
            {
                chlId = _channel.baseChlPara.ChannelId, devId = _device.m_DevId,
                msgType = type, sendtime = sent, elapse = elapse, msgBytes = frame
            });
        }
    }
}
