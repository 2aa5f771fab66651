// SKELETON: to be written by issue 4.
using System.Drawing;
namespace PowerMonitor
{
    static class IconFactory
    {
        public static Icon Create(string text, Color color, int size)
        {
            using (var b = new Bitmap(size, size)) return Icon.FromHandle(b.GetHicon());
        }
    }
}
