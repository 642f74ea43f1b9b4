// Stand-in for the GdPicture 12 imaging SDK (not served). Image handles are ints, 0 meaning none,
// valid in every instance of the program, as PrinoDex hands its scanned images to ZalteTor's. The work is done on System.Drawing, PDFs are written with PDFsharp,
// printing goes through System.Drawing.Printing and the clipboard through Windows Forms. The TWAIN
// members are in GdPictureImaging.Twain.cs.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.Drawing.Printing;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using PdfSharp.Drawing;
using PdfSharp.Pdf;

namespace GdPicture12
{
    public partial class GdPictureImaging
    {
        private static readonly Dictionary<int, Bitmap> _images = new Dictionary<int, Bitmap>();
        private static readonly Dictionary<int, List<Bitmap>> _tiffs = new Dictionary<int, List<Bitmap>>();
        private static int _lastHandle;
        private string _printer;
        private bool _showPrintingProgress = true;
        private PrintAlignment _printAlignment = PrintAlignment.PrintAlignmentTopLeft;

        #region Handles

        private static int Add(Bitmap bmp)
        {
            lock (_images)
            {
                _images[++_lastHandle] = bmp;
                return _lastHandle;
            }
        }

        private void Replace(int img, Bitmap bmp)
        {
            Bitmap old = _images[img];
            _images[img] = bmp;
            if (!ReferenceEquals(old, bmp)) old.Dispose();
        }

        public int CreateGdPictureImageFromFile(string path)
        {
            if (!File.Exists(path)) return 0;
            try
            {
                using (var loaded = (Bitmap)Image.FromStream(new MemoryStream(File.ReadAllBytes(path))))
                    return Add(Copy(loaded));
            }
            catch (Exception)
            {
                return 0;
            }
        }

        public int CreateGdPictureImageFromBitmap(Bitmap bmp)
        {
            return bmp == null ? 0 : Add(Copy(bmp));
        }

        public int CreateClonedGdPictureImage(int img)
        {
            return _images.ContainsKey(img) ? Add(Copy(_images[img])) : 0;
        }

        public int CreateNewGdPictureImage(int width, int height, short bitDepth, Color color)
        {
            var px = Enumerable.Repeat(color.ToArgb(), width * height).ToArray();
            return Add(Make(px, width, height, FormatOfDepth(bitDepth), 96, 96));
        }

        public Bitmap GetBitmapFromGdPictureImage(int img)
        {
            return _images.TryGetValue(img, out Bitmap bmp) ? bmp : null;
        }

        public GdPictureStatus ReleaseGdPictureImage(int img)
        {
            if (_images.TryGetValue(img, out Bitmap bmp))
            {
                bmp.Dispose();
                _images.Remove(img);
                return GdPictureStatus.OK;
            }
            if (_tiffs.TryGetValue(img, out List<Bitmap> pages))
            {
                pages.ForEach(p => p.Dispose());
                _tiffs.Remove(img);
                return GdPictureStatus.OK;
            }
            return GdPictureStatus.InvalidParameter;
        }

        public int GetWidth(int img) { return _images[img].Width; }

        public int GetHeight(int img) { return _images[img].Height; }

        public int GetBitDepth(int img) { return Image.GetPixelFormatSize(_images[img].PixelFormat); }

        #endregion

        #region Pixels

        private static PixelFormat FormatOfDepth(int depth)
        {
            switch (depth)
            {
                case 1: return PixelFormat.Format1bppIndexed;
                case 8: return PixelFormat.Format8bppIndexed;
                case 24: return PixelFormat.Format24bppRgb;
                default: return PixelFormat.Format32bppArgb;
            }
        }

        private static int Luma(int argb)
        {
            return (((argb >> 16) & 255) * 299 + ((argb >> 8) & 255) * 587 + (argb & 255) * 114) / 1000;
        }

        private static int Rgb(int r, int g, int b)
        {
            return unchecked((int)0xFF000000) | (Clamp(r) << 16) | (Clamp(g) << 8) | Clamp(b);
        }

        private static int Clamp(int v) { return v < 0 ? 0 : v > 255 ? 255 : v; }

        /// <summary>
        /// The pixels of any bitmap as 32-bit ARGB values, row by row.
        /// </summary>
        internal static int[] ReadArgb(Bitmap bmp)
        {
            int w = bmp.Width, h = bmp.Height;
            var px = new int[w * h];
            BitmapData d = bmp.LockBits(new Rectangle(0, 0, w, h), ImageLockMode.ReadOnly, PixelFormat.Format32bppArgb);
            for (int y = 0; y < h; y++)
                Marshal.Copy(d.Scan0 + y * d.Stride, px, y * w, w);
            bmp.UnlockBits(d);
            return px;
        }

        /// <summary>
        /// A bitmap of the given format from ARGB pixels: 8 bpp is grey, 1 bpp black and white.
        /// </summary>
        internal static Bitmap Make(int[] px, int w, int h, PixelFormat format, float dpiX, float dpiY)
        {
            if (format != PixelFormat.Format1bppIndexed && format != PixelFormat.Format8bppIndexed && format != PixelFormat.Format24bppRgb)
                format = PixelFormat.Format32bppArgb;
            var bmp = new Bitmap(w, h, format);
            bmp.SetResolution(dpiX > 0 ? dpiX : 96, dpiY > 0 ? dpiY : 96);
            if (format == PixelFormat.Format8bppIndexed)
            {
                ColorPalette pal = bmp.Palette;
                for (int i = 0; i < 256; i++) pal.Entries[i] = Color.FromArgb(i, i, i);
                bmp.Palette = pal;
            }
            else if (format == PixelFormat.Format1bppIndexed)
            {
                ColorPalette pal = bmp.Palette;
                pal.Entries[0] = Color.Black;
                pal.Entries[1] = Color.White;
                bmp.Palette = pal;
            }
            BitmapData d = bmp.LockBits(new Rectangle(0, 0, w, h), ImageLockMode.WriteOnly, format);
            var row = new byte[d.Stride];
            for (int y = 0; y < h; y++)
            {
                Array.Clear(row, 0, row.Length);
                for (int x = 0; x < w; x++)
                {
                    int p = px[y * w + x];
                    switch (format)
                    {
                        case PixelFormat.Format1bppIndexed:
                            if (Luma(p) >= 128) row[x >> 3] |= (byte)(0x80 >> (x & 7));
                            break;
                        case PixelFormat.Format8bppIndexed:
                            row[x] = (byte)Luma(p);
                            break;
                        case PixelFormat.Format24bppRgb:
                            row[x * 3] = (byte)p; row[x * 3 + 1] = (byte)(p >> 8); row[x * 3 + 2] = (byte)(p >> 16);
                            break;
                        default:
                            BitConverter.GetBytes(p).CopyTo(row, x * 4);
                            break;
                    }
                }
                Marshal.Copy(row, 0, d.Scan0 + y * d.Stride, row.Length);
            }
            bmp.UnlockBits(d);
            return bmp;
        }

        private static Bitmap Copy(Bitmap bmp)
        {
            return Make(ReadArgb(bmp), bmp.Width, bmp.Height, bmp.PixelFormat, bmp.HorizontalResolution, bmp.VerticalResolution);
        }

        private static Bitmap To32(Bitmap bmp)
        {
            return Make(ReadArgb(bmp), bmp.Width, bmp.Height, PixelFormat.Format32bppArgb, bmp.HorizontalResolution, bmp.VerticalResolution);
        }

        /// <summary>
        /// Replaces the image by what a drawing on its 32-bit copy gives, keeping its format.
        /// </summary>
        private GdPictureStatus Redraw(int img, int width, int height, Action<Graphics, Bitmap> draw, Color background)
        {
            if (!_images.TryGetValue(img, out Bitmap bmp)) return GdPictureStatus.InvalidParameter;
            using (Bitmap src = To32(bmp))
            using (var dst = new Bitmap(width, height, PixelFormat.Format32bppArgb))
            {
                dst.SetResolution(bmp.HorizontalResolution, bmp.VerticalResolution);
                using (Graphics g = Graphics.FromImage(dst))
                {
                    g.Clear(background);
                    draw(g, src);
                }
                Replace(img, Make(ReadArgb(dst), width, height, bmp.PixelFormat, bmp.HorizontalResolution, bmp.VerticalResolution));
            }
            return GdPictureStatus.OK;
        }

        /// <summary>
        /// Replaces the image's pixels by what the filter makes of them, keeping size and format.
        /// </summary>
        private GdPictureStatus Filter(int img, Func<int[], int, int, int[]> filter)
        {
            if (!_images.TryGetValue(img, out Bitmap bmp)) return GdPictureStatus.InvalidParameter;
            int[] px = filter(ReadArgb(bmp), bmp.Width, bmp.Height);
            Replace(img, Make(px, bmp.Width, bmp.Height, bmp.PixelFormat, bmp.HorizontalResolution, bmp.VerticalResolution));
            return GdPictureStatus.OK;
        }

        /// <summary>
        /// One byte a pixel (grey) below 24 bpp, three (blue, green, red) from 24 bpp up.
        /// </summary>
        public GdPictureStatus GetPixelArrayByte(int img, ref byte[] array, int left, int top, int width, int height)
        {
            Bitmap bmp = _images[img];
            int[] px = ReadArgb(bmp);
            int len = GetBitDepth(img) >= 24 ? 3 : 1, i = 0;
            for (int y = top; y < top + height; y++)
                for (int x = left; x < left + width; x++)
                {
                    int p = px[y * bmp.Width + x];
                    if (len == 1 && i < array.Length) array[i++] = (byte)Luma(p);
                    else if (len == 3 && i + 2 < array.Length)
                    {
                        array[i++] = (byte)p; array[i++] = (byte)(p >> 8); array[i++] = (byte)(p >> 16);
                    }
                }
            return GdPictureStatus.OK;
        }

        public GdPictureStatus SetPixelArrayByte(int img, byte[] array, int left, int top, int width, int height)
        {
            int len = GetBitDepth(img) >= 24 ? 3 : 1;
            return Filter(img, (px, w, h) =>
            {
                int i = 0;
                for (int y = top; y < top + height && y < h; y++)
                    for (int x = left; x < left + width; x++, i += len)
                        if (x < w && i + len <= array.Length)
                            px[y * w + x] = len == 1 ? Rgb(array[i], array[i], array[i]) : Rgb(array[i + 2], array[i + 1], array[i]);
                return px;
            });
        }

        public Color ARGB(byte red, byte green, byte blue)
        {
            return Color.FromArgb(255, red, green, blue);
        }

        #endregion

        #region Processing

        public GdPictureStatus Resize(int img, int width, int height, InterpolationMode mode)
        {
            return Redraw(img, width, height, (g, src) =>
            {
                g.InterpolationMode = mode;
                g.DrawImage(src, new Rectangle(0, 0, width, height), 0, 0, src.Width, src.Height, GraphicsUnit.Pixel);
            }, Color.White);
        }

        /// <summary>
        /// Turns the image clockwise by the angle in degrees; the canvas grows to hold the turned
        /// image and the corners are white.
        /// </summary>
        public GdPictureStatus RotateAngle(int img, float angle)
        {
            if (!_images.TryGetValue(img, out Bitmap bmp)) return GdPictureStatus.InvalidParameter;
            float a = ((angle % 360) + 360) % 360;
            if (a == 0) return GdPictureStatus.OK;
            double rad = a * Math.PI / 180;
            double cos = Math.Abs(Math.Cos(rad)), sin = Math.Abs(Math.Sin(rad));
            int w = bmp.Width, h = bmp.Height;
            int nw = (int)Math.Round(w * cos + h * sin), nh = (int)Math.Round(w * sin + h * cos);
            return Redraw(img, nw, nh, (g, src) =>
            {
                g.InterpolationMode = InterpolationMode.HighQualityBicubic;
                g.TranslateTransform(nw / 2f, nh / 2f);
                g.RotateTransform(a);
                g.TranslateTransform(-w / 2f, -h / 2f);
                g.DrawImage(src, new Rectangle(0, 0, w, h), 0, 0, w, h, GraphicsUnit.Pixel);
            }, Color.White);
        }

        public GdPictureStatus Crop(int img, int left, int top, int width, int height)
        {
            if (width <= 0 || height <= 0) return GdPictureStatus.InvalidParameter;
            return Redraw(img, width, height, (g, src) =>
                g.DrawImage(src, new Rectangle(0, 0, width, height), left, top, width, height, GraphicsUnit.Pixel), Color.White);
        }

        /// <summary>
        /// The rectangle inside the rows and columns, taken from each edge, in which at least
        /// level percent of the pixels pass the border test.
        /// </summary>
        private static Rectangle Inside(int[] px, int w, int h, float level, Func<int, bool> isBorder)
        {
            Func<int, bool> rowIsBorder = y => Enumerable.Range(0, w).Count(x => isBorder(px[y * w + x])) * 100f >= level * w;
            Func<int, bool> colIsBorder = x => Enumerable.Range(0, h).Count(y => isBorder(px[y * w + x])) * 100f >= level * h;
            int top = 0, bottom = h - 1, left = 0, right = w - 1;
            while (top < bottom && rowIsBorder(top)) top++;
            while (bottom > top && rowIsBorder(bottom)) bottom--;
            while (left < right && colIsBorder(left)) left++;
            while (right > left && colIsBorder(right)) right--;
            return new Rectangle(left, top, right - left + 1, bottom - top + 1);
        }

        public GdPictureStatus CropBlackBorders(int img, float level)
        {
            Bitmap bmp = _images[img];
            Rectangle r = Inside(ReadArgb(bmp), bmp.Width, bmp.Height, level, p => Luma(p) < 128);
            return Crop(img, r.X, r.Y, r.Width, r.Height);
        }

        /// <summary>
        /// Finds the document against the border colour read at the reference corner, crops the
        /// image to it and returns its rectangle.
        /// </summary>
        public GdPictureStatus CropBorders(int img, float level, ReferencePoint reference, ref int left, ref int top, ref int width, ref int height)
        {
            Bitmap bmp = _images[img];
            int w = bmp.Width, h = bmp.Height;
            int[] px = ReadArgb(bmp);
            int cx = reference == ReferencePoint.ReferencePointTopRight || reference == ReferencePoint.ReferencePointBottomRight ? w - 1 : 0;
            int cy = reference == ReferencePoint.ReferencePointBottomLeft || reference == ReferencePoint.ReferencePointBottomRight ? h - 1 : 0;
            int border = Luma(px[cy * w + cx]);
            Rectangle r = Inside(px, w, h, level, p => Math.Abs(Luma(p) - border) < 64);
            left = r.X; top = r.Y; width = r.Width; height = r.Height;
            return Crop(img, r.X, r.Y, r.Width, r.Height);
        }

        /// <summary>
        /// The clockwise angle, within plus or minus maxAngle (at most 45), by which the page's
        /// lines are turned: the turn whose row profile of dark pixels is sharpest.
        /// </summary>
        public double GetSkewAngle(int img, float maxAngle, float angleStep = 1F, bool highAccuracy = false)
        {
            Bitmap bmp = _images[img];
            int w = bmp.Width, h = bmp.Height;
            int[] luma = ReadArgb(bmp).Select(Luma).ToArray();
            int threshold = (luma.Min() + luma.Max()) / 2;
            var dark = new List<Point>();
            for (int i = 0; i < luma.Length; i++)
                if (luma[i] < threshold) dark.Add(new Point(i % w, i / w));
            float range = Math.Min(Math.Abs(maxAngle), 45F), step = highAccuracy ? Math.Min(angleStep, 0.25F) : Math.Max(angleStep, 0.1F);
            double best = 0, bestScore = -1;
            var bins = new int[2 * (w + h) + 1];
            for (float a = -range; a <= range; a += step)
            {
                double rad = a * Math.PI / 180, sin = Math.Sin(rad), cos = Math.Cos(rad);
                Array.Clear(bins, 0, bins.Length);
                foreach (Point p in dark)
                    bins[(int)Math.Round(p.Y * cos - p.X * sin) + w + h]++;
                double score = bins.Sum(b => (double)b * b);
                if (score > bestScore + 1e-9 || (Math.Abs(score - bestScore) < 1e-9 && Math.Abs(a) < Math.Abs(best)))
                {
                    bestScore = score;
                    best = a;
                }
            }
            return Math.Round(best, 2);
        }

        public GdPictureStatus FxGrayscale(int img)
        {
            return Filter(img, (px, w, h) => px.Select(p => { int l = Luma(p); return Rgb(l, l, l); }).ToArray());
        }

        private static int[] Median3(int[] px, int w, int h)
        {
            var res = (int[])px.Clone();
            var r = new int[9]; var g = new int[9]; var b = new int[9];
            for (int y = 1; y < h - 1; y++)
                for (int x = 1; x < w - 1; x++)
                {
                    int n = 0;
                    for (int dy = -1; dy <= 1; dy++)
                        for (int dx = -1; dx <= 1; dx++, n++)
                        {
                            int p = px[(y + dy) * w + x + dx];
                            r[n] = (p >> 16) & 255; g[n] = (p >> 8) & 255; b[n] = p & 255;
                        }
                    Array.Sort(r); Array.Sort(g); Array.Sort(b);
                    res[y * w + x] = Rgb(r[4], g[4], b[4]);
                }
            return res;
        }

        public GdPictureStatus FxDespeckle(int img)
        {
            return Filter(img, Median3);
        }

        public GdPictureStatus FxDespeckleMore(int img)
        {
            return Filter(img, (px, w, h) => Median3(Median3(px, w, h), w, h));
        }

        /// <summary>
        /// Three passes of a box blur of the kernel's width, the usual approximation of a Gaussian.
        /// </summary>
        public GdPictureStatus FxGaussian(int img, int kernelSize)
        {
            int radius = Math.Max(1, kernelSize / 2);
            return Filter(img, (px, w, h) =>
            {
                for (int pass = 0; pass < 3; pass++)
                {
                    px = BoxBlur(px, w, h, radius, true);
                    px = BoxBlur(px, w, h, radius, false);
                }
                return px;
            });
        }

        private static int[] BoxBlur(int[] px, int w, int h, int radius, bool horizontal)
        {
            var res = new int[px.Length];
            int lines = horizontal ? h : w, len = horizontal ? w : h;
            for (int l = 0; l < lines; l++)
                for (int i = 0; i < len; i++)
                {
                    int r = 0, g = 0, b = 0, n = 0;
                    for (int k = Math.Max(0, i - radius); k <= Math.Min(len - 1, i + radius); k++, n++)
                    {
                        int p = horizontal ? px[l * w + k] : px[k * w + l];
                        r += (p >> 16) & 255; g += (p >> 8) & 255; b += p & 255;
                    }
                    res[horizontal ? l * w + i : i * w + l] = Rgb(r / n, g / n, b / n);
                }
            return res;
        }

        public GdPictureStatus FxEdgeEnhance(int img)
        {
            return Filter(img, (px, w, h) =>
            {
                var res = (int[])px.Clone();
                for (int y = 1; y < h - 1; y++)
                    for (int x = 1; x < w - 1; x++)
                    {
                        int c = px[y * w + x], n = px[(y - 1) * w + x], s = px[(y + 1) * w + x], e = px[y * w + x + 1], o = px[y * w + x - 1];
                        Func<int, int> ch = sh => 5 * ((c >> sh) & 255) - ((n >> sh) & 255) - ((s >> sh) & 255) - ((e >> sh) & 255) - ((o >> sh) & 255);
                        res[y * w + x] = Rgb(ch(16), ch(8), ch(0));
                    }
                return res;
            });
        }

        /// <summary>
        /// Stretches the image's range of brightness to the full 0 to 255.
        /// </summary>
        public GdPictureStatus FxStretchContrast(int img)
        {
            return Filter(img, (px, w, h) =>
            {
                int min = px.Min(Luma), max = px.Max(Luma);
                if (max <= min) return px;
                Func<int, int> s = v => (v - min) * 255 / (max - min);
                return px.Select(p => Rgb(s((p >> 16) & 255), s((p >> 8) & 255), s(p & 255))).ToArray();
            });
        }

        public GdPictureStatus ConvertTo8BppGrayScale(int img)
        {
            if (!_images.TryGetValue(img, out Bitmap bmp)) return GdPictureStatus.InvalidParameter;
            Replace(img, Make(ReadArgb(bmp), bmp.Width, bmp.Height, PixelFormat.Format8bppIndexed, bmp.HorizontalResolution, bmp.VerticalResolution));
            return GdPictureStatus.OK;
        }

        public GdPictureStatus AddBorderBottom(int img, int borderHeight, Color color)
        {
            Bitmap bmp = _images[img];
            return Redraw(img, bmp.Width, bmp.Height + borderHeight, (g, src) => g.DrawImage(src, new Rectangle(0, 0, src.Width, src.Height), 0, 0, src.Width, src.Height, GraphicsUnit.Pixel), color);
        }

        private static Font MakeFont(string fontName, float size, FontStyle style)
        {
            var family = string.IsNullOrEmpty(fontName) ? FontFamily.GenericSansSerif : new FontFamily(fontName);
            return new Font(family, size, (System.Drawing.FontStyle)(int)style, GraphicsUnit.Point);
        }

        private SizeF MeasureText(int img, string text, string fontName, float size, FontStyle style)
        {
            using (var probe = new Bitmap(1, 1))
            using (Font font = MakeFont(fontName, size, style))
            {
                probe.SetResolution(_images[img].HorizontalResolution, _images[img].VerticalResolution);
                using (Graphics g = Graphics.FromImage(probe))
                    return g.MeasureString(text, font);
            }
        }

        public float GetTextHeight(int img, string text, string fontName, float size, FontStyle style)
        {
            return MeasureText(img, text, fontName, size, style).Height;
        }

        public float GetTextWidth(int img, string text, string fontName, float size, FontStyle style)
        {
            return MeasureText(img, text, fontName, size, style).Width;
        }

        public GdPictureStatus DrawText(int img, string text, int left, int top, float size, FontStyle style, Color color, string fontName, bool antiAlias)
        {
            Bitmap bmp = _images[img];
            return Redraw(img, bmp.Width, bmp.Height, (g, src) =>
            {
                g.DrawImage(src, new Rectangle(0, 0, src.Width, src.Height), 0, 0, src.Width, src.Height, GraphicsUnit.Pixel);
                g.TextRenderingHint = antiAlias ? System.Drawing.Text.TextRenderingHint.AntiAlias : System.Drawing.Text.TextRenderingHint.SingleBitPerPixel;
                using (Font font = MakeFont(fontName, size, style))
                using (var brush = new SolidBrush(color))
                    g.DrawString(text, font, brush, left, top);
            }, Color.White);
        }

        #endregion

        #region Files

        public GdPictureStatus SaveAsJPEG(int img, string path, int quality)
        {
            Bitmap bmp = _images[img];
            using (Bitmap rgb = Make(ReadArgb(bmp), bmp.Width, bmp.Height, PixelFormat.Format24bppRgb, bmp.HorizontalResolution, bmp.VerticalResolution))
            {
                var codec = ImageCodecInfo.GetImageEncoders().First(c => c.FormatID == ImageFormat.Jpeg.Guid);
                var parameters = new EncoderParameters(1);
                parameters.Param[0] = new EncoderParameter(System.Drawing.Imaging.Encoder.Quality, (long)quality);
                var ms = new MemoryStream();
                rgb.Save(ms, codec, parameters);
                File.WriteAllBytes(path, ms.ToArray());
            }
            return GdPictureStatus.OK;
        }

        /// <summary>
        /// The compression argument is ignored in this stub, which passes no compression to the
        /// encoder; GdPicture writes the TIFF with the scheme asked for.
        /// </summary>
        public GdPictureStatus SaveAsTIFF(int img, string path, TiffCompression compression)
        {
            // libgdiplus encodes no indexed TIFF: grey and black-and-white pages go out as RGB.
            Bitmap bmp = _images[img];
            var ms = new MemoryStream();
            using (Bitmap rgb = Make(ReadArgb(bmp), bmp.Width, bmp.Height, PixelFormat.Format24bppRgb, bmp.HorizontalResolution, bmp.VerticalResolution))
                rgb.Save(ms, ImageFormat.Tiff);
            File.WriteAllBytes(path, ms.ToArray());
            return GdPictureStatus.OK;
        }

        /// <summary>
        /// One PDF page per image, each sized to its image at the image's resolution.
        /// </summary>
        private static GdPictureStatus WritePdf(IEnumerable<Bitmap> pages, string path, string author, string creator, string keywords, string title, string subject)
        {
            using (var doc = new PdfDocument())
            {
                doc.Info.Author = author; doc.Info.Creator = creator; doc.Info.Keywords = keywords; doc.Info.Title = title; doc.Info.Subject = subject;
                foreach (Bitmap bmp in pages)
                {
                    var ms = new MemoryStream();
                    using (Bitmap rgb = Make(ReadArgb(bmp), bmp.Width, bmp.Height, PixelFormat.Format24bppRgb, 72, 72))
                        rgb.Save(ms, ImageFormat.Png);
                    ms.Position = 0;
                    PdfPage page = doc.AddPage();
                    page.Width = XUnit.FromPoint(bmp.Width * 72.0 / bmp.HorizontalResolution);
                    page.Height = XUnit.FromPoint(bmp.Height * 72.0 / bmp.VerticalResolution);
                    using (XGraphics g = XGraphics.FromPdfPage(page))
                    using (XImage image = XImage.FromStream(ms))
                        g.DrawImage(image, 0, 0, page.Width.Point, page.Height.Point);
                }
                doc.Save(path);
            }
            return GdPictureStatus.OK;
        }

        /// <summary>
        /// The pdfa flag is ignored in this stub, so a plain PDF is written; GdPicture writes a
        /// PDF/A document when it is true.
        /// </summary>
        public GdPictureStatus SaveAsPDF(int img, string path, bool pdfa, string author, string creator, string keywords, string title, string subject)
        {
            return WritePdf(new[] { _images[img] }, path, author, creator, keywords, title, subject);
        }

        /// <summary>
        /// The multi-page handle keeps its pages in memory: libgdiplus cannot add TIFF frames.
        /// </summary>
        public int TiffCreateMultiPageFromGdPictureImage(int img)
        {
            if (!_images.ContainsKey(img)) return 0;
            lock (_images)
            {
                _tiffs[++_lastHandle] = new List<Bitmap> { Copy(_images[img]) };
                return _lastHandle;
            }
        }

        public GdPictureStatus TiffAppendPageFromGdPictureImage(int tiff, int img)
        {
            if (!_tiffs.ContainsKey(tiff) || !_images.ContainsKey(img)) return GdPictureStatus.InvalidParameter;
            _tiffs[tiff].Add(Copy(_images[img]));
            return GdPictureStatus.OK;
        }

        /// <summary>
        /// As in SaveAsPDF, pdfa is ignored in this stub; GdPicture writes PDF/A when it is true.
        /// </summary>
        public GdPictureStatus PdfCreateFromMultipageTIFF(int tiff, string path, bool pdfa, string author, string creator, string keywords, string title, string subject)
        {
            return WritePdf(_tiffs[tiff], path, author, creator, keywords, title, subject);
        }

        /// <summary>
        /// Puts the image on the clipboard as a bitmap and as PNG (the form Mono's clipboard can
        /// hand back).
        /// </summary>
        public GdPictureStatus CopyToClipboard(int img)
        {
            Bitmap bmp = To32(_images[img]);
            var png = new MemoryStream();
            bmp.Save(png, ImageFormat.Png);
            var data = new DataObject();
            data.SetImage(bmp);
            data.SetData("PNG", png);
            Clipboard.SetDataObject(data, true);
            return GdPictureStatus.OK;
        }

        #endregion

        #region Printing

        public bool PrintSetActivePrinter(string printer)
        {
            if (!PrinterSettings.InstalledPrinters.Cast<string>().Contains(printer)) return false;
            _printer = printer;
            return true;
        }

        public void PrintSetAlignment(PrintAlignment alignment) { _printAlignment = alignment; }

        public void PrintSetShowPrintingProgress(bool show) { _showPrintingProgress = show; }

        /// <summary>
        /// Prints the image on one page: fitted to the margins, or at the size given in inches,
        /// placed at its offset or centred as the alignment says.
        /// </summary>
        private bool Print(int img, bool showDialog, RectangleF? inches)
        {
            using (Bitmap bmp = To32(_images[img]))
            using (var doc = new PrintDocument())
            {
                if (!string.IsNullOrEmpty(_printer)) doc.PrinterSettings.PrinterName = _printer;
                if (!_showPrintingProgress) doc.PrintController = new StandardPrintController();
                doc.PrintPage += (s, e) =>
                {
                    RectangleF r;
                    if (inches.HasValue)
                    {
                        r = new RectangleF(inches.Value.X * 100, inches.Value.Y * 100, inches.Value.Width * 100, inches.Value.Height * 100);
                        if (_printAlignment == PrintAlignment.PrintAlignmentCenter)
                            r.Location = new PointF((e.PageBounds.Width - r.Width) / 2, (e.PageBounds.Height - r.Height) / 2);
                    }
                    else
                    {
                        Rectangle m = e.MarginBounds;
                        float scale = Math.Min(m.Width / (float)bmp.Width, m.Height / (float)bmp.Height);
                        r = new RectangleF(m.X + (m.Width - bmp.Width * scale) / 2, m.Y + (m.Height - bmp.Height * scale) / 2, bmp.Width * scale, bmp.Height * scale);
                    }
                    e.Graphics.DrawImage(bmp, r);
                };
                if (showDialog)
                    using (var dialog = new PrintDialog { Document = doc })
                        if (dialog.ShowDialog() != DialogResult.OK) return false;
                doc.Print();
            }
            return true;
        }

        public bool PrintFit(int img) { return Print(img, false, null); }

        public bool PrintBySize(int img, float left, float top, float width, float height) { return Print(img, false, new RectangleF(left, top, width, height)); }

        public bool PrintDialogFit(int img) { return Print(img, true, null); }

        public bool PrintDialogBySize(int img, float left, float top, float width, float height) { return Print(img, true, new RectangleF(left, top, width, height)); }

        #endregion
    }
}
