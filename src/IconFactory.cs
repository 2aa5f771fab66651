/*
 * Draws the tray number with a small built-in pixel font (digits, '.', 'k', '-') on a transparent
 * square, so it stays sharp at 16 px where a scaled system font blurs. Glyphs are 5 rows high and
 * are enlarged by whole pixels to fill the square: "88" at 16 px uses 2x3 blocks, "188" 1x2.
 * The icon is assembled as .ico bytes holding one 32-bit DIB, which keeps its alpha on every
 * platform, including where an icon made from a bitmap handle would lose it.
 */
using System;
using System.Drawing;
using System.IO;

namespace PowerMonitor
{
    static class IconFactory
    {
        /// <summary>Glyph rows, top to bottom; the row length is the glyph's width.</summary>
        private static string[] Glyph(char c)
        {
            switch (c)
            {
                case '0': return new[] { "111", "101", "101", "101", "111" };
                case '1': return new[] { "010", "110", "010", "010", "111" };
                case '2': return new[] { "111", "001", "111", "100", "111" };
                case '3': return new[] { "111", "001", "111", "001", "111" };
                case '4': return new[] { "101", "101", "111", "001", "001" };
                case '5': return new[] { "111", "100", "111", "001", "111" };
                case '6': return new[] { "111", "100", "111", "101", "111" };
                case '7': return new[] { "111", "001", "001", "001", "001" };
                case '8': return new[] { "111", "101", "111", "101", "111" };
                case '9': return new[] { "111", "101", "111", "001", "111" };
                case '.': return new[] { "0", "0", "0", "0", "1" };
                case '-': return new[] { "000", "000", "111", "000", "000" };
                case 'k': return new[] { "100", "101", "110", "101", "101" };
                default: return null;
            }
        }

        /// <summary>
        /// Returns a size×size icon with text centred in color. Characters outside the font are
        /// skipped. Blocks are no wider than tall and at most twice as tall as wide; text wider
        /// than the square at one pixel per column is squeezed to fit.
        /// </summary>
        public static Icon Create(string text, Color color, int size)
        {
            // Glyph columns of the whole text with one empty column between glyphs.
            int width = 0;
            foreach (char c in text)
            {
                string[] g = Glyph(c);
                if (g != null) width += (width > 0 ? 1 : 0) + g[0].Length;
            }
            uint[] argb = new uint[size * size];
            if (width > 0)
            {
                double sy = Math.Max(1, Math.Floor(size / 5.0));
                double sx = width <= size ? Math.Min(sy, Math.Floor((double)size / width)) : (double)size / width;
                sy = Math.Max(1, Math.Min(sy, Math.Floor(2 * sx)));
                int ox = (int)((size - width * sx) / 2);
                int oy = (int)((size - 5 * sy) / 2);
                uint ink = (uint)color.ToArgb();
                int col = 0;
                foreach (char c in text)
                {
                    string[] g = Glyph(c);
                    if (g == null) continue;
                    for (int y = 0; y < 5; y++)
                        for (int x = 0; x < g[y].Length; x++)
                            if (g[y][x] == '1') Fill(argb, size, ink, ox, sx, col + x, oy, sy, y);
                    col += g[0].Length + 1;
                }
            }
            return FromPixels(argb, size);
        }

        /// <summary>Paints glyph cell (cx, cy) as a block of the scaled grid, at least one pixel.</summary>
        private static void Fill(uint[] argb, int size, uint ink, int ox, double sx, int cx, int oy, double sy, int cy)
        {
            int x0 = ox + (int)(cx * sx), x1 = Math.Max(x0 + 1, ox + (int)((cx + 1) * sx));
            int y0 = oy + (int)(cy * sy), y1 = Math.Max(y0 + 1, oy + (int)((cy + 1) * sy));
            for (int y = Math.Max(0, y0); y < Math.Min(size, y1); y++)
                for (int x = Math.Max(0, x0); x < Math.Min(size, x1); x++)
                    argb[y * size + x] = ink;
        }

        /// <summary>
        /// Writes an .ico with one entry: a 32-bit DIB (rows bottom-up, double height for the
        /// mask) followed by the 1-bit AND mask, set where the pixel is fully transparent.
        /// </summary>
        private static Icon FromPixels(uint[] argb, int size)
        {
            int maskStride = (size + 31) / 32 * 4;
            int imageBytes = 40 + size * size * 4 + maskStride * size;
            using (var ms = new MemoryStream())
            using (var w = new BinaryWriter(ms))
            {
                // ICONDIR and its single ICONDIRENTRY (the image follows at offset 22).
                w.Write((short)0); w.Write((short)1); w.Write((short)1);
                w.Write((byte)(size >= 256 ? 0 : size)); w.Write((byte)(size >= 256 ? 0 : size));
                w.Write((byte)0); w.Write((byte)0);
                w.Write((short)1); w.Write((short)32); w.Write(imageBytes); w.Write(22);
                // BITMAPINFOHEADER
                w.Write(40); w.Write(size); w.Write(size * 2); w.Write((short)1); w.Write((short)32);
                w.Write(0); w.Write(imageBytes - 40); w.Write(0); w.Write(0); w.Write(0); w.Write(0);
                // A little-endian ARGB value is the B, G, R, A byte order a DIB expects.
                for (int y = size - 1; y >= 0; y--)
                    for (int x = 0; x < size; x++)
                        w.Write(argb[y * size + x]);
                for (int y = size - 1; y >= 0; y--)
                {
                    byte[] row = new byte[maskStride];
                    for (int x = 0; x < size; x++)
                        if ((argb[y * size + x] >> 24) == 0) row[x >> 3] |= (byte)(0x80 >> (x & 7));
                    w.Write(row);
                }
                w.Flush();
                ms.Position = 0;
                return new Icon(ms);
            }
        }
    }
}
