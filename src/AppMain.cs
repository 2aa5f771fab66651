using System.Collections.Generic;
using PowerMonitor.BaseCtrl;

namespace PowerMonitor
{
    /// <summary>
    /// 主程序共用数据：通道列表和待显示的收发报文
    /// </summary>
    public static class AppMain
    {
        //通道列表
        public static List<Channel> ChlList = new List<Channel>();
        //收发报文队列
        public static Queue<msgInfo> msgQueue = new Queue<msgInfo>();
    }
}
