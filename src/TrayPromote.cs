/*
 * Keeps the tray icon out of the overflow area. Explorer records each notification icon as a
 * subkey of the current user's Control Panel\NotifyIconSettings with the owning program's
 * ExecutablePath; setting that entry's IsPromoted to 1 shows the icon on the taskbar. Explorer
 * only creates the entry some time after the icon first appears, so callers retry.
 */
using System;
using Microsoft.Win32;

namespace PowerMonitor
{
    static class TrayPromote
    {
        private const string SettingsKey = @"Control Panel\NotifyIconSettings";

        /// <summary>
        /// Marks the entry whose ExecutablePath is exePath (compared without case) as promoted.
        /// Returns false when there is no such entry yet or the registry cannot be written.
        /// </summary>
        public static bool Apply(string exePath)
        {
            try
            {
                using (RegistryKey root = Registry.CurrentUser.OpenSubKey(SettingsKey))
                {
                    if (root == null) return false;
                    foreach (string name in root.GetSubKeyNames())
                    {
                        using (RegistryKey entry = root.OpenSubKey(name, true))
                        {
                            if (entry == null) continue;
                            string path = entry.GetValue("ExecutablePath") as string;
                            if (!string.Equals(path, exePath, StringComparison.OrdinalIgnoreCase)) continue;
                            entry.SetValue("IsPromoted", 1, RegistryValueKind.DWord);
                            return true;
                        }
                    }
                }
            }
            catch (Exception x) { Paths.Log("promote: " + x.Message); }
            return false;
        }
    }
}
