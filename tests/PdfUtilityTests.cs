/*
 * Checks the PDF helpers: turning a JPEG into a one-page PDF sized from its resolution, and
 * rendering every page of a PDF into one bitmap or JPEG at 300 dpi. It also checks that the PDF
 * library loads. Missing input files give null rather than an exception. PdfSharp writes the
 * inputs and reads the outputs back.
 */
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using PdfSharp.Pdf;
using PdfSharp.Pdf.IO;
using PritaTra;
using Xunit;

namespace Tests
{
    public class PdfUtilityTests
    {
        private readonly string _dir = Pictures.NewFolder();

        /// <summary>
        /// A JPEG of 400 x 300 pixels; with a resolution, its JFIF header carries it in dots per inch.
        /// </summary>
        private string Jpeg(string name, int dpi)
        {
            string path = Pictures.Save(Pictures.Lines(400, 300), _dir, name, ImageFormat.Jpeg);
            byte[] bytes = File.ReadAllBytes(path);
            // Offsets follow the JFIF header: byte 13 is the density unit (1 for dots per inch, 0
            // for none), and bytes 14 to 17 hold the big-endian horizontal and vertical density.
            // 200 dpi writes 0 and 200 into each pair.
            bytes[13] = (byte)(dpi > 0 ? 1 : 0);
            bytes[14] = bytes[16] = (byte)(dpi >> 8);
            bytes[15] = bytes[17] = (byte)dpi;
            File.WriteAllBytes(path, bytes);
            return path;
        }

        private static PdfPage ReadPage(byte[] pdf)
        {
            // Import mode is enough to read a page's size.
            return PdfReader.Open(new MemoryStream(pdf), PdfDocumentOpenMode.Import).Pages[0];
        }

        [Fact]
        public void ConvertJpegToPdfSizesThePageToTheImage()
        {
            PdfPage page = ReadPage(DebenuUtility.ConvertJpegToPdf(Jpeg("at200.jpg", 200)));
            // At 200 dpi the 400 by 300 pixel image is 2 by 1.5 inches, or 144 by 108 points.
            Assert.Equal(400 / 200.0 * 72, page.Width.Point, 1);
            Assert.Equal(300 / 200.0 * 72, page.Height.Point, 1);

            page = ReadPage(DebenuUtility.ConvertJpegToPdf(Jpeg("none.jpg", 0)));
            // With no density unit, the test expects one point per pixel.
            Assert.Equal(400, page.Width.Point, 1);
            Assert.Null(DebenuUtility.ConvertJpegToPdf(Path.Combine(_dir, "missing.jpg")));
        }

        [Fact]
        public void ConvertPdfToBitmapAndJpegStackThePagesAt300Dpi()
        {
            string pdf = Path.Combine(_dir, "two.pdf");
            using (var doc = new PdfDocument())
            {
                PdfPage first = doc.AddPage(), second = doc.AddPage();
                first.Width = PdfSharp.Drawing.XUnit.FromPoint(144); first.Height = PdfSharp.Drawing.XUnit.FromPoint(72);
                second.Width = PdfSharp.Drawing.XUnit.FromPoint(216); second.Height = PdfSharp.Drawing.XUnit.FromPoint(144);
                doc.Save(pdf);
            }
            Bitmap stacked = DebenuUtility.ConvertPdfToBitmap(pdf);
            // Pages of 144 by 72 and 216 by 144 points become 600 by 300 and 900 by 600 pixels at
            // 300 dpi. Stacked, the width is that of the wider page and the heights add, giving
            // 900 by 900.
            Assert.Equal(new Size(900, 900), stacked.Size);
            Assert.Equal(300, stacked.HorizontalResolution);

            using (var jpeg = Image.FromStream(new MemoryStream(DebenuUtility.ConvertPdfToJpeg(pdf))))
                Assert.Equal(new Size(900, 900), jpeg.Size);
            Assert.Null(DebenuUtility.ConvertPdfToBitmap(Path.Combine(_dir, "missing.pdf")));
            Assert.Null(DebenuUtility.ConvertPdfToJpeg(Path.Combine(_dir, "missing.pdf")));
        }

        [Fact]
        public void GetPdfLibraryGivesALoadedLibraryThatStaysLocked()
        {
            var library = new LanreviaDebenuPDFLibrary().GetPDFLibrary();
            Assert.True(library.LibraryLoaded());
            // The library loads but Unlocked reports 0. A DLL path that does not exist leaves it
            // unloaded.
            Assert.Equal(0, library.Unlocked());
            Assert.False(new DebenuPDFLibraryDLL1011.PDFLibrary(Path.Combine(_dir, "missing.dll")).LibraryLoaded());
        }
    }
}
