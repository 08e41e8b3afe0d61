using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.Drawing.Text;
using System.IO;

namespace UniversalTranslatorSetup
{
    /// <summary>
    /// The app's icon: one drawing serves the setup's IconBox and the .ico file that Installer writes
    /// for the exe, the shortcuts and the Installed-apps entry.
    /// </summary>
    static class IconMaker
    {
        /// <summary>
        /// Draws the icon into a size by size square at the origin: an accent tile holding a white
        /// speech bubble with an "A".
        /// </summary>
        public static void Draw(Graphics g, float size)
        {
            g.SmoothingMode = SmoothingMode.AntiAlias;
            g.TextRenderingHint = TextRenderingHint.AntiAliasGridFit;
            RectangleF bubble = new RectangleF(size * 0.18f, size * 0.18f, size * 0.64f, size * 0.5f);
            using (GraphicsPath tile = Look.Round(new RectangleF(0, 0, size, size), size * 0.22f))
            using (GraphicsPath body = Look.Round(bubble, size * 0.12f))
            using (SolidBrush accent = new SolidBrush(Look.Accent))
            using (Font f = new Font("Segoe UI", size * 0.34f, FontStyle.Bold, GraphicsUnit.Pixel))
            using (StringFormat sf = new StringFormat())
            {
                g.FillPath(accent, tile);
                g.FillPath(Brushes.White, body);
                g.FillPolygon(Brushes.White, new PointF[] {
                    new PointF(size * 0.3f, bubble.Bottom - 1), new PointF(size * 0.3f, size * 0.84f), new PointF(size * 0.5f, bubble.Bottom - 1) });
                sf.Alignment = StringAlignment.Center;
                sf.LineAlignment = StringAlignment.Center;
                g.DrawString("A", f, accent, bubble, sf);
            }
        }

        /// <summary>
        /// Writes a .ico with 16, 32 and 48 pixel images, each a 32-bit bitmap with alpha.
        /// </summary>
        public static void WriteIco(string path)
        {
            int[] sizes = { 16, 32, 48 };
            byte[][] images = new byte[sizes.Length][];
            for (int i = 0; i < sizes.Length; i++) images[i] = Image(sizes[i]);
            using (BinaryWriter w = new BinaryWriter(File.Create(path)))
            {
                // ICONDIR: reserved, type 1 (icon), count; then one 16-byte entry per image.
                w.Write((short)0); w.Write((short)1); w.Write((short)sizes.Length);
                int offset = 6 + 16 * sizes.Length;
                for (int i = 0; i < sizes.Length; i++)
                {
                    w.Write((byte)sizes[i]); w.Write((byte)sizes[i]); w.Write((byte)0); w.Write((byte)0);
                    w.Write((short)1); w.Write((short)32); w.Write(images[i].Length); w.Write(offset);
                    offset += images[i].Length;
                }
                foreach (byte[] image in images) w.Write(image);
            }
        }

        /// <summary>
        /// One icon image: a BITMAPINFOHEADER whose height counts the colour rows and the mask rows,
        /// the BGRA rows bottom-up, then an all-clear AND mask (alpha decides the shape).
        /// </summary>
        static byte[] Image(int s)
        {
            int maskRow = (s + 31) / 32 * 4;
            using (Bitmap bmp = new Bitmap(s, s, PixelFormat.Format32bppArgb))
            using (MemoryStream ms = new MemoryStream())
            using (BinaryWriter w = new BinaryWriter(ms))
            {
                using (Graphics g = Graphics.FromImage(bmp)) Draw(g, s);
                w.Write(40); w.Write(s); w.Write(s * 2); w.Write((short)1); w.Write((short)32);
                w.Write(0); w.Write(s * s * 4 + maskRow * s); w.Write(0); w.Write(0); w.Write(0); w.Write(0);
                for (int y = s - 1; y >= 0; y--)
                    for (int x = 0; x < s; x++)
                    {
                        Color c = bmp.GetPixel(x, y);
                        w.Write(c.B); w.Write(c.G); w.Write(c.R); w.Write(c.A);
                    }
                w.Write(new byte[maskRow * s]);
                w.Flush();
                return ms.ToArray();
            }
        }
    }
}
