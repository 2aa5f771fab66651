using System;

namespace PowerMonitor.BaseCtrl
{
    /// <summary>
    /// 数据类型
    /// </summary>
    public enum eDataType
    {
        SHORT,
        USHORT,
        WORD,
        BYTE,
        INT32,
        UINT32,
        LONG,
        FLOAT,
        DOUBLE,
        BCD4,
        BCD2_2,
        BCD1_3,
        BCD8,
        BCD6_2,
        BCD4_4
    }

    /// <summary>
    /// 字节顺序（寄存器数据在报文中的排列）
    /// </summary>
    public enum eByteSqueue
    {
        高位在前,
        高字在前,
        低位在前,
        低字在前,
        三四一二
    }

    /// <summary>
    /// 报文校验结果，数值与 Modbus.MB_* 相同
    /// </summary>
    public enum eErrInfo : ushort
    {
        NoErr = 0,
        AddrErr = 1,
        FunErr = 2,
        CRC16Err = 4,
        FrameErr = 8,
        LenErr = 16,
        ComNotOpen = 0xFFFF
    }

    /// <summary>
    /// 报文类型
    /// </summary>
    public enum eMsgType
    {
        msgSend,
        msgReceiveOK,
        msgReceiveFail,
        msgInsSend,
        msgInsReceiveOK,
        msgInsReceiveFail
    }

    /// <summary>
    /// 收发报文信息，放入 AppMain.msgQueue 供报文窗口显示
    /// </summary>
    public class msgInfo
    {
        //通道ID
        public int chlId;
        //设备ID
        public int devId;
        //报文类型
        public eMsgType msgType;
        //发送时间
        public DateTime sendtime;
        //收到回复所用的毫秒数
        public int elapse;
        //报文内容
        public byte[] msgBytes;
    }

    /// <summary>
    /// 设备数据项
    /// </summary>
    public class DevDataItem
    {
        //数据项ID
        public int ItemId;
        //名称
        public string strName;
        //显示格式
        public string strFormat;
        //当前值
        public double dCurValue;
        //下发值
        public double dWriteValue;
        //倍率
        public float fmult = 1;
        //数据类型
        public eDataType dataType;
        //功能码
        public byte bFunCode = 3;
        //寄存器地址
        public ushort usRegAddr;
    }

    /// <summary>
    /// 通道参数
    /// </summary>
    public class ChannelPara
    {
        //通道ID
        public int ChannelId;
        //通道名称
        public string ChannelName;
    }

    /// <summary>
    /// 通道基类
    /// </summary>
    public abstract class Channel
    {
        public ChannelPara baseChlPara = new ChannelPara();

        /// <summary>
        /// 按序号取设备
        /// </summary>
        public abstract BaseDevice GetDevByIndex(int index);
    }

    /// <summary>
    /// 设备基类
    /// </summary>
    public abstract class BaseDevice
    {
        //通讯是否连接
        public bool isConnected;
        //是否投入运行
        public bool isWorking;

        /// <summary>
        /// 数据项个数
        /// </summary>
        public abstract int GetDataItemCnt();

        /// <summary>
        /// 按序号取数据项
        /// </summary>
        public abstract DevDataItem GetDataItem(int index);
    }
}
