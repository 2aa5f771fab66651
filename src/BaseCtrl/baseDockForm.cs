using WeifenLuo.WinFormsUI.Docking;

namespace PowerMonitor.BaseCtrl
{
    /// <summary>
    /// 可停靠窗口基类
    /// </summary>
    public class baseDockForm : DockContent
    {
    }
}
