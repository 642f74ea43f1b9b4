// Stand-in engine for the Debenu PDF Library DLL (a Windows native DLL, not served). Built as
// DebenuPDFLibraryDLL1011.dll and loaded by the PDFLibrary stand-in; it does the work with
// System.Drawing, PDFsharp and pdftoppm. UnlockKey always refuses.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using PdfSharp.Drawing;
using PdfSharp.Pdf;
using PdfSharp.Pdf.IO;

namespace DebenuPDFLibraryDLL1011
{
    public static class Engine
    {
        private class Instance
        {
            public readonly List<string> Images = new List<string>();
            public int Selected;
            public double PageWidth = 612, PageHeight = 792;
            public readonly List<KeyValuePair<string, XRect>> Drawn = new List<KeyValuePair<string, XRect>>();
            public string Loaded;
        }

        private static readonly Dictionary<int, Instance> Instances = new Dictionary<int, Instance>();

        public static int CreateLibrary()
        {
            lock (Instances)
            {
                Instances[Instances.Count + 1] = new Instance();
                return Instances.Count;
            }
        }

        private static Instance Get(int id)
        {
            lock (Instances) return Instances[id];
        }

        public static int UnlockKey(int id, string key) { return 0; }

        public static int Unlocked(int id) { return 0; }

        public static int AddImageFromFile(int id, string fileName, int options)
        {
            if (!File.Exists(fileName)) return 0;
            Get(id).Images.Add(fileName);
            return Get(id).Images.Count;
        }

        public static int SelectImage(int id, int imageId)
        {
            if (imageId < 1 || imageId > Get(id).Images.Count) return 0;
            Get(id).Selected = imageId;
            return 1;
        }

        private static string SelectedFile(int id)
        {
            Instance i = Get(id);
            return i.Selected > 0 ? i.Images[i.Selected - 1] : null;
        }

        /// <summary>
        /// The resolution a JPEG's JFIF header gives in dots per inch, 0 when it gives none; other
        /// images report the resolution they carry.
        /// </summary>
        private static int Resolution(int id, bool horizontal)
        {
            string file = SelectedFile(id);
            if (file == null) return 0;
            byte[] head = new byte[18];
            using (FileStream fs = File.OpenRead(file)) fs.Read(head, 0, head.Length);
            if (head[0] == 0xFF && head[1] == 0xD8)
            {
                if (head[2] != 0xFF || head[3] != 0xE0 || head[6] != (byte)'J' || head[13] == 0) return 0;
                int density = horizontal ? (head[14] << 8) | head[15] : (head[16] << 8) | head[17];
                return head[13] == 2 ? (int)Math.Round(density * 2.54) : density;
            }
            using (var image = Image.FromFile(file))
                return (int)Math.Round(horizontal ? image.HorizontalResolution : image.VerticalResolution);
        }

        public static int ImageHorizontalResolution(int id) { return Resolution(id, true); }

        public static int ImageVerticalResolution(int id) { return Resolution(id, false); }

        private static Size ImageSize(int id)
        {
            string file = SelectedFile(id);
            if (file == null) return Size.Empty;
            using (var image = Image.FromFile(file)) return image.Size;
        }

        public static int ImageWidth(int id) { return ImageSize(id).Width; }

        public static int ImageHeight(int id) { return ImageSize(id).Height; }

        public static int SetPageDimensions(int id, double width, double height)
        {
            Get(id).PageWidth = width;
            Get(id).PageHeight = height;
            return 1;
        }

        /// <summary>
        /// Only the top-left origin (1) is offered, as a PDF page is drawn on here.
        /// </summary>
        public static int SetOrigin(int id, int origin) { return origin == 1 ? 1 : 0; }

        public static int DrawImage(int id, double left, double top, double width, double height)
        {
            string file = SelectedFile(id);
            if (file == null) return 0;
            Get(id).Drawn.Add(new KeyValuePair<string, XRect>(file, new XRect(left, top, width, height)));
            return 1;
        }

        /// <summary>
        /// The document as PDF bytes; null when its page has no size, which a PDF cannot hold.
        /// </summary>
        public static byte[] SaveToString(int id)
        {
            Instance i = Get(id);
            if (i.PageWidth <= 0 || i.PageHeight <= 0) return null;
            using (var doc = new PdfDocument())
            using (var ms = new MemoryStream())
            {
                PdfPage page = doc.AddPage();
                page.Width = XUnit.FromPoint(i.PageWidth);
                page.Height = XUnit.FromPoint(i.PageHeight);
                using (XGraphics g = XGraphics.FromPdfPage(page))
                    foreach (var drawn in i.Drawn)
                        using (XImage image = XImage.FromFile(drawn.Key))
                            g.DrawImage(image, drawn.Value);
                doc.Save(ms);
                return ms.ToArray();
            }
        }

        public static int LoadFromFile(int id, string fileName, string password)
        {
            if (!File.Exists(fileName)) return 0;
            Get(id).Loaded = fileName;
            return 1;
        }

        /// <summary>
        /// Until a file loads, the library holds its own document of one blank page.
        /// </summary>
        public static int PageCount(int id)
        {
            string file = Get(id).Loaded;
            if (file == null) return 1;
            using (PdfDocument doc = PdfReader.Open(file, PdfDocumentOpenMode.Import)) return doc.PageCount;
        }

        /// <summary>
        /// The page rendered by pdftoppm at the resolution given, as PNG bytes; the blank page of the
        /// library's own document, white, while no file is loaded.
        /// </summary>
        public static byte[] RenderPageToString(int id, double dpi, int page, int options)
        {
            Instance library = Get(id);
            if (library.Loaded == null)
                using (var blank = new Bitmap((int)(library.PageWidth / 72 * dpi), (int)(library.PageHeight / 72 * dpi)))
                using (var png = new MemoryStream())
                {
                    using (Graphics g = Graphics.FromImage(blank)) g.Clear(Color.White);
                    blank.Save(png, System.Drawing.Imaging.ImageFormat.Png);
                    return png.ToArray();
                }
            string output = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            var info = new ProcessStartInfo("pdftoppm", string.Format("-r {0} -f {1} -l {1} -png -singlefile \"{2}\" \"{3}\"", dpi, page, Get(id).Loaded, output)) { UseShellExecute = false };
            using (Process process = Process.Start(info)) process.WaitForExit();
            if (!File.Exists(output + ".png")) return new byte[0];
            byte[] bytes = File.ReadAllBytes(output + ".png");
            File.Delete(output + ".png");
            return bytes;
        }
    }
}
