/*
 * Returns a window's display scale relative to 96 DPI, so 144 DPI gives 1.5, falling back to the
 * screen DPI and finally to 1.
 */
using System;
using System.Drawing;
using System.Runtime.InteropServices;

namespace PowerMonitor
{
    static class Dpi
    {
        [DllImport("user32.dll")]
        static extern uint GetDpiForWindow(IntPtr hwnd);

        public static float ForWindow(IntPtr hwnd)
        {
            try
            {
                if (hwnd != IntPtr.Zero)
                {
                    uint dpi = GetDpiForWindow(hwnd);
                    // A DPI outside 48 to 600 is treated as invalid and falls through to the
                    // screen DPI.
                    if (dpi >= 48 && dpi <= 600) return dpi / 96f;
                }
            }
            catch { }
            try
            {
                using (Graphics g = Graphics.FromHwnd(IntPtr.Zero))
                    return g.DpiX / 96f;
            }
            catch { return 1f; }
        }
    }
}
