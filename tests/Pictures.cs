/*
 * Draws the test images in memory and saves them into fresh temporary folders. There is a page of
 * black bars and a card with a navy band and a skin-coloured oval, each 24-bit RGB at a set
 * resolution.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;

namespace Tests
{
    /// <summary>
    /// Pictures the tests draw, saved as files in a fresh folder.
    /// </summary>
    public static class Pictures
    {
        public static string NewFolder()
        {
            // A random name under the temp path gives each caller its own folder.
            string dir = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            Directory.CreateDirectory(dir);
            return dir;
        }

        public static Bitmap Draw(int width, int height, Color background, Action<Graphics> draw, float dpi = 200)
        {
            var bmp = new Bitmap(width, height, PixelFormat.Format24bppRgb);
            // The resolution defaults to 200 dpi.
            bmp.SetResolution(dpi, dpi);
            using (Graphics g = Graphics.FromImage(bmp))
            {
                g.Clear(background);
                // Drawing happens after the clear and before the Graphics is disposed.
                draw(g);
            }
            return bmp;
        }

        /// <summary>
        /// A white page with black lines of "text".
        /// </summary>
        public static Bitmap Lines(int width = 400, int height = 300)
        {
            return Draw(width, height, Color.White, g =>
            {
                // For the default 400 by 300 page, bars start at y 37 and step by 30 while below
                // 262. That gives eight bars, each 320 wide from x 40 and max(3, 5) = 5 high.
                for (int y = height / 8; y < height * 7 / 8; y += height / 10)
                    g.FillRectangle(Brushes.Black, width / 10, y, width * 8 / 10, Math.Max(3, height / 60));
            });
        }

        /// <summary>
        /// A white card with one face-coloured oval, its left side at faceX.
        /// </summary>
        public static Bitmap Card(int width = 320, int height = 200, int faceX = 40)
        {
            return Draw(width, height, Color.White, g =>
            {
                // The band is 20 pixels high and inset 10 from the top and sides. The oval is 70
                // by 90 at y 50, and a negative faceX pushes part of it off the left edge.
                g.FillRectangle(Brushes.Navy, 10, 10, width - 20, 20);
                using (var skin = new SolidBrush(Color.FromArgb(224, 172, 140)))
                    g.FillEllipse(skin, faceX, 50, 70, 90);
            });
        }

        public static string Save(Bitmap bmp, string dir, string name, ImageFormat format)
        {
            string path = Path.Combine(dir, name);
            bmp.Save(path, format);
            return path;
        }
    }
}
