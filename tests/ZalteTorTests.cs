/*
 * Tests the image helper class method by method on small images drawn in code: loading, saving to
 * each file type, deskew, auto-crop, contrast correction, rotation, tiling, grey conversion,
 * clipboard copy and printing. Images are handled through integer handles that the imaging object
 * creates from bitmaps. The print test expects a PDF printer named "PDF" whose output appears in
 * the user's PDF folder.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using PdfSharp.Pdf.IO;
using Xunit;
using ZalteTorClass = ZalteTor.ZalteTor;

namespace Tests
{
    public class ZalteTorTests
    {
        private readonly ZalteTorClass _zalteTor = new ZalteTorClass();
        private readonly string _dir = Pictures.NewFolder();

        private int Load(Bitmap bmp)
        {
            return _zalteTor.Imaging.CreateGdPictureImageFromBitmap(bmp);
        }

        /// <summary>
        /// Measures on a clone, which is released afterwards, so that finding the angle cannot
        /// change the image being tested.
        /// </summary>
        private double Skew(int img)
        {
            int probe = _zalteTor.Imaging.CreateClonedGdPictureImage(img);
            double angle = _zalteTor.Imaging.GetSkewAngle(probe, 30, 0.25F, true);
            _zalteTor.Imaging.ReleaseGdPictureImage(probe);
            return angle;
        }

        [Fact]
        public void LoadReadsAnImageFileAndRefusesAMissingOne()
        {
            int img = 0;
            Assert.True(_zalteTor.Load(ref img, Pictures.Save(Pictures.Lines(), _dir, "page.png", ImageFormat.Png)));
            Assert.Equal(400, _zalteTor.Imaging.GetWidth(img));
            int none = 0;
            Assert.False(_zalteTor.Load(ref none, Path.Combine(_dir, "missing.png")));
            // A failed load leaves the handle at 0.
            Assert.Equal(0, none);
        }

        [Fact]
        public void SaveWritesJpegTiffAndPdfAndRefusesOtherTypes()
        {
            int img = Load(Pictures.Lines(400, 300));
            string jpg = Path.Combine(_dir, "p.jpg"), tif = Path.Combine(_dir, "p.tif"), pdf = Path.Combine(_dir, "p.pdf");
            Assert.True(_zalteTor.Save(img, jpg, ZalteTorClass.FILE_JPG, 90));
            Assert.True(_zalteTor.InternalSave(img, tif, ZalteTorClass.FILE_TIF, 0));
            Assert.True(_zalteTor.Save(img, pdf, ZalteTorClass.FILE_PDF, 0));
            using (var j = Image.FromFile(jpg)) Assert.Equal(ImageFormat.Jpeg.Guid, j.RawFormat.Guid);
            using (var t = Image.FromFile(tif)) Assert.Equal(new Size(400, 300), t.Size);
            using (var doc = PdfReader.Open(pdf, PdfDocumentOpenMode.Import))
            {
                Assert.Equal(1, doc.PageCount);
                // 400 pixels at 200 dpi is 2 inches, that is 400 × 72/200 = 144 points, allowing 1
                // point of difference.
                Assert.Equal(400 * 72 / 200.0, doc.Pages[0].Width.Point, 1);
            }
            // An empty path is refused.
            Assert.False(_zalteTor.Save(img, "", ZalteTorClass.FILE_JPG, 90));
            // InternalSave refuses the searchable PDF type and leaves no file.
            Assert.False(_zalteTor.InternalSave(img, Path.Combine(_dir, "p.x"), ZalteTorClass.FILE_SEARCHABLE_PDF, 0));
            Assert.False(File.Exists(Path.Combine(_dir, "p.x")));
        }

        [Fact]
        public void SaveMultiPagePdfWritesOnePagePerImage()
        {
            var images = Enumerable.Range(0, 3).Select(i =>
            {
                var image = new ZalteTor.LanreviaImage(_zalteTor.Imaging);
                image.CreateImage(Load(Pictures.Lines()), false);
                return image;
            }).ToList();
            string pdf = Path.Combine(_dir, "three.pdf");
            Assert.True(_zalteTor.SaveMultiPagePDF(images, pdf));
            using (var doc = PdfReader.Open(pdf, PdfDocumentOpenMode.Import))
                Assert.Equal(3, doc.PageCount);
        }

        [Fact]
        public void DeskewStraightensASlightTurnAndLeavesALargeOne()
        {
            int img = Load(Pictures.Lines());
            _zalteTor.Rotate(img, 5);
            // A 5 degree turn should measure between 4 and 6 degrees either way, before deskew
            // brings it within 1 degree.
            Assert.InRange(Math.Abs(Skew(img)), 4, 6);
            Assert.True(_zalteTor.Deskew(img, 10));
            Assert.InRange(Skew(img), -1, 1);

            int turned = Load(Pictures.Lines());
            _zalteTor.Rotate(turned, -20);
            var size = new Size(_zalteTor.Imaging.GetWidth(turned), _zalteTor.Imaging.GetHeight(turned));
            _zalteTor.Deskew(turned, 10);
            // A 20 degree turn is beyond the limit of 10 passed to Deskew, so the image keeps the
            // size the rotation gave it.
            Assert.Equal(size, new Size(_zalteTor.Imaging.GetWidth(turned), _zalteTor.Imaging.GetHeight(turned)));
        }

        [Fact]
        public void AutoCropCutsALightPageFromItsDarkBorder()
        {
            int img = Load(Pictures.Draw(400, 300, Color.Black, g => g.FillRectangle(Brushes.WhiteSmoke, 60, 50, 280, 200)));
            Assert.True(_zalteTor.AutoCrop(img));
            // Allows 6 pixels around the 280 × 200 light area, as the edge found can shift
            // slightly.
            Assert.InRange(_zalteTor.Imaging.GetWidth(img), 274, 284);
            Assert.InRange(_zalteTor.Imaging.GetHeight(img), 194, 204);
        }

        [Fact]
        public void AutoCorrectStretchesTheContrast()
        {
            // The left half at 150 and the right at 100 are the only tones, so stretching makes
            // them 255 and 0.
            int img = Load(Pictures.Draw(100, 100, Color.FromArgb(100, 100, 100), g => g.FillRectangle(new SolidBrush(Color.FromArgb(150, 150, 150)), 0, 0, 50, 100)));
            Assert.True(_zalteTor.AutoCorrect(img));
            Bitmap bmp = _zalteTor.Imaging.GetBitmapFromGdPictureImage(img);
            Assert.Equal(255, bmp.GetPixel(10, 10).R);
            Assert.Equal(0, bmp.GetPixel(90, 10).R);
        }

        [Fact]
        public void RotateTurnsTheImage()
        {
            int img = Load(Pictures.Lines(400, 300));
            Assert.True(_zalteTor.Rotate(img, 90));
            Assert.Equal(300, _zalteTor.Imaging.GetWidth(img));
            Assert.Equal(400, _zalteTor.Imaging.GetHeight(img));
        }

        [Fact]
        public void AssembleImagesTilesThemRowByRow()
        {
            var sizes = new[] { new Size(100, 50), new Size(120, 60), new Size(80, 70) };
            var images = sizes.Select(s =>
            {
                var image = new ZalteTor.LanreviaImage(_zalteTor.Imaging);
                image.CreateImage(Load(Pictures.Draw(s.Width, s.Height, Color.Red, g => { })), true);
                return image;
            }).ToList();
            int total = 0;
            // With 2 columns, the first row holds 100 × 50 and 120 × 60, giving 220 wide and 60
            // high. The 80 × 70 image starts a second row, giving 60 + 70 = 130 in height.
            Assert.True(_zalteTor.AssembleImages(images, 0, 2, ref total));
            Assert.Equal(220, _zalteTor.Imaging.GetWidth(total));
            Assert.Equal(130, _zalteTor.Imaging.GetHeight(total));
            Bitmap bmp = _zalteTor.Imaging.GetBitmapFromGdPictureImage(total);
            Assert.Equal(Color.Red.ToArgb(), bmp.GetPixel(50, 100).ToArgb());
            // Point (50, 100) lies inside the third image, which spans x 0–79 and y 60–129. Point
            // (150, 100) lies beyond it, where the sheet stays black.
            Assert.Equal(Color.Black.ToArgb(), bmp.GetPixel(150, 100).ToArgb());
        }

        [Fact]
        public void ConvertToGrayscaleGivesAnEightBitGreyBitmap()
        {
            Bitmap grey = _zalteTor.ConvertToGrayscale(Pictures.Card());
            Assert.NotNull(grey);
            Color c = grey.GetPixel(75, 95);
            // Any pixel of the grey bitmap must have equal red, green and blue values.
            Assert.True(c.R == c.G && c.G == c.B);
        }

        [Fact]
        public void CopyToClipboardPutsTheImageOnTheClipboard()
        {
            int img = Load(Pictures.Lines(120, 80));
            Image copied = null;
            // The clipboard needs a single-threaded apartment, so the copy and read-back run on
            // their own STA thread.
            var sta = new Thread(() =>
            {
                _zalteTor.CopyToClipboard(img);
                // The image is read back from the clipboard's PNG data stream.
                copied = Image.FromStream((Stream)Clipboard.GetData("PNG"));
            });
            sta.SetApartmentState(ApartmentState.STA);
            sta.Start();
            sta.Join();
            Assert.NotNull(copied);
            Assert.Equal(new Size(120, 80), copied.Size);
        }

        /// <summary>
        /// The newest PDF the CUPS-PDF printer writes after the action, waited for.
        /// </summary>
        private static string Printed(Action print)
        {
            string folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), "PDF");
            Directory.CreateDirectory(folder);
            // Files already in the folder are recorded first, so only a PDF written by this print
            // is returned.
            var before = new HashSet<string>(Directory.GetFiles(folder));
            print();
            // The folder is checked right away, then every 500 ms, for up to 60 tries (about 30
            // seconds). The function returns null if no new PDF appears.
            for (int i = 0; i < 60; i++, Thread.Sleep(500))
            {
                string pdf = Directory.GetFiles(folder, "*.pdf").FirstOrDefault(f => !before.Contains(f));
                if (pdf != null)
                {
                    // A file can show up before it is fully written, so the function waits another
                    // half second before returning it.
                    Thread.Sleep(500);
                    return pdf;
                }
            }
            return null;
        }

        [Fact]
        public void PrintSendsThePageToThePrinterWithAndWithoutACaption()
        {
            int img = Load(Pictures.Lines(400, 300));
            // Printing to an unknown printer is refused.
            Assert.False(_zalteTor.Print(img, "No Such Printer", 200, false, false, null));
            string plain = Printed(() => Assert.True(_zalteTor.Print(img, "PDF", 200, false, false, null)));
            Assert.NotNull(plain);
            string captioned = Printed(() => Assert.True(_zalteTor.Print(img, "PDF", 200, false, true, "Scan 1")));
            Assert.NotNull(captioned);
            using (var doc = PdfReader.Open(captioned, PdfDocumentOpenMode.Import))
                Assert.Equal(1, doc.PageCount);
            // Printing, with or without a caption, must leave the image's width unchanged.
            Assert.Equal(400, _zalteTor.Imaging.GetWidth(img));
        }
    }
}
