/*
 * Runs the tray application as a single copy per login session: a named mutex picks the first
 * process, later copies only signal a named event and exit, and the first copy routes unhandled
 * and UI-thread exceptions to the log before running the tray context.
 */
using System;
using System.Threading;
using System.Windows.Forms;
using System.Drawing.Drawing2D;

namespace PowerMonitor
{
    static class Program
    {
        static Mutex _mutex;

        [STAThread]
        static void Main(string[] args)
        {
            bool created;
            // The static field keeps the mutex referenced for the whole run; created comes back
            // false when another process already owns the name, which sends this copy down the
            // signal-and-exit path.
            _mutex = new Mutex(true, @"Local\PowerMonitor.SingleInstance", out created);
            if (!created)
            {
                // 已运行:通知它弹出面板后退出
                try
                {
                    EventWaitHandle h;
                    if (EventWaitHandle.TryOpenExisting("PowerMonitor.ShowPanel", out h))
                    {
                        h.Set();
                        h.Dispose();
                    }
                }
                catch { }
                return;
            }

            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            AppDomain.CurrentDomain.UnhandledException += (s, e) => Paths.Log("unhandled: " + e.ExceptionObject);
            Application.ThreadException += (s, e) => Paths.Log("thread: " + e.Exception.Message);

            try
            {
                Application.Run(new TrayContext());
            }
            catch (Exception ex)
            {
                Paths.Log("fatal: " + ex);
            }
        }
    }
}
