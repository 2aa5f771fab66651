/*
 * Picks the interface font family once, in the static constructor, preferring Segoe UI Variable
 * Text when installed and falling back to Segoe UI, then builds fonts sized in pixels from that
 * family.
 */
using System.Drawing;
using System.Drawing.Text;

namespace PowerMonitor
{
    static class Fonts
    {
        public static readonly string Ui;

        static Fonts()
        {
            Ui = "Segoe UI";
            try
            {
                using (InstalledFontCollection ifc = new InstalledFontCollection())
                {
                    foreach (FontFamily f in ifc.Families)
                        if (f.Name == "Segoe UI Variable Text") { Ui = "Segoe UI Variable Text"; break; }
                }
            }
            catch { }
        }

        /// <summary>按像素单位创建界面字体</summary>
        public static Font Make(float px, FontStyle style)
        {
            return new Font(Ui, px, style, GraphicsUnit.Pixel);
        }
    }
}
