/*
 * Resolves a per-user settings folder under the roaming application data directory, creating it on
 * first access, and appends timestamped lines to a log file kept there.
 */
using System;
using System.IO;
using System.Text;

namespace PowerMonitor
{
    static class Paths
    {
        /// <summary>用户配置目录 %APPDATA%\PowerMonitor(免管理员)</summary>
        public static string ConfigDir
        {
            get
            {
                string dir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "PowerMonitor");
                if (!Directory.Exists(dir)) Directory.CreateDirectory(dir);
                return dir;
            }
        }

        /// <summary>配置文件 ini 路径</summary>
        public static string ConfigFile
        {
            get { return Path.Combine(ConfigDir, "settings.ini"); }
        }

        public static string LogFile
        {
            get { return Path.Combine(ConfigDir, "log.txt"); }
        }

        /// <summary>追加一行日志(日志过大时自动重建)</summary>
        public static void Log(string msg)
        {
            // Every failure is swallowed, so Log can be called from exception handlers without
            // throwing again.
            try
            {
                FileInfo fi = new FileInfo(LogFile);
                // Deleting the log once it passes 200 KB keeps its size bounded; the append that
                // follows starts a fresh file.
                if (fi.Exists && fi.Length > 200 * 1024) fi.Delete();
                File.AppendAllText(LogFile, DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + "  " + msg + Environment.NewLine, Encoding.UTF8);
            }
            catch { }
        }
    }
}
