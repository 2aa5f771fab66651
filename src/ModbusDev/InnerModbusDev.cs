using System.Collections.Generic;
using PowerMonitor.BaseCtrl;

namespace PowerMonitor.ModbusDev
{
    /// <summary>
    /// 内部Modbus通道
    /// </summary>
    public class InnerModbusChannel : Channel
    {
        //设备列表
        public List<InnerModbusDevice> m_DeviceList = new List<InnerModbusDevice>();

        public override BaseDevice GetDevByIndex(int index)
        {
            return m_DeviceList[index];
        }
    }

    /// <summary>
    /// 内部Modbus设备，数据项即其数据模板
    /// </summary>
    public class InnerModbusDevice : BaseDevice
    {
        //设备ID
        public int m_DevId;
        //设备名称
        public string m_DevName;
        //设备地址
        public byte bAddr = 1;
        //字节顺序
        public eByteSqueue byteSqueue = eByteSqueue.高位在前;
        //数据模板列表
        public List<InnerModbusTemplate> m_DataList = new List<InnerModbusTemplate>();

        public override int GetDataItemCnt()
        {
            return m_DataList.Count;
        }

        public override DevDataItem GetDataItem(int index)
        {
            return m_DataList[index];
        }
    }

    /// <summary>
    /// 内部Modbus数据模板
    /// </summary>
    public class InnerModbusTemplate : DevDataItem
    {
        //小数位数
        public int PointNum;
    }
}
