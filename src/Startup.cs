/*
 * Turns launching at login on and off through the current user's Run key, where a value named
 * after the program holds its quoted executable path. Registry failures are logged and leave the
 * setting as it was.
 */
using System;
using Microsoft.Win32;
using System.Windows.Forms;

namespace PowerMonitor
{
    static class Startup
    {
        private const string RunKey = @"Software\Microsoft\Windows\CurrentVersion\Run";
        private const string ValueName = "PowerMonitor";

        /// <summary>The Run value's data: the executable path in quotes, so spaces are safe.</summary>
        private static string Command
        {
            get { return "\"" + Application.ExecutablePath + "\""; }
        }

        /// <summary>Writes the Run value when on, deletes it when off.</summary>
        public static void Set(bool on)
        {
            try
            {
                using (RegistryKey key = Registry.CurrentUser.CreateSubKey(RunKey))
                {
                    if (on) key.SetValue(ValueName, Command, RegistryValueKind.String);
                    else key.DeleteValue(ValueName, false);
                }
            }
            catch (Exception x) { Paths.Log("startup: " + x.Message); }
        }

        /// <summary>
        /// True only when the Run value points at this executable; a value left by a copy at
        /// another path counts as off, so toggling rewrites it.
        /// </summary>
        public static bool IsEnabled()
        {
            try
            {
                using (RegistryKey key = Registry.CurrentUser.OpenSubKey(RunKey))
                {
                    if (key == null) return false;
                    return string.Equals(key.GetValue(ValueName) as string, Command, StringComparison.OrdinalIgnoreCase);
                }
            }
            catch { return false; }
        }
    }
}
