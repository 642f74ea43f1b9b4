/*
 * Tests the scanning workflow end to end by putting image files in a feeder folder, scanning them
 * through the imaging layer's named source, and checking the files saved into an output folder.
 * Each test builds a profile with Profile, opens the source with Scanner, runs Scan, then
 * PostScanImageProcessing, which writes the files and empties the batch. ScanAndSave runs that
 * sequence and also checks the page count and bit depth in between. Scanned converts feeder pixel
 * sizes into scanned ones so the saved sizes can be checked exactly.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using GdPicture12;
using PdfSharp.Pdf.IO;
using PritaTra;
using Xunit;

namespace Tests
{
    public class ScanningTests
    {
        /// <summary>
        /// xUnit builds a new instance for each test, so every test gets its own empty feeder and
        /// output folders.
        /// </summary>
        private readonly string _feeder = Pictures.NewFolder();
        private readonly string _output = Pictures.NewFolder();

        public ScanningTests()
        {
            // Points the imaging layer's feeder variable at this test's folder, so the pages Feed
            // writes there are the ones Scan acquires.
            Environment.SetEnvironmentVariable(GdPictureImaging.FeederVariable, _feeder);
        }

        /// <summary>
        /// Puts pages in the feeder: 200 x 300 at 200 dpi, white with a black mark at the top left.
        /// </summary>
        private void Feed(int count, Func<Bitmap> page = null)
        {
            // The random part of each name keeps a later Feed call from overwriting pages from an
            // earlier one.
            for (int i = 0; i < count; i++)
                Pictures.Save(page != null ? page() : Pictures.Draw(200, 300, Color.White, g => g.FillRectangle(Brushes.Black, 0, 0, 40, 40)), _feeder, "page" + i + Path.GetRandomFileName() + ".png", ImageFormat.Png);
        }

        /// <summary>
        /// Every profile scans from the same named source into this test's output folder, with base
        /// name "scan" at 200 dpi. As the tests below show, file type 0 gives one file named scan
        /// plus its extension, 1 gives one file per page, and 2 numbers the file past those already
        /// in the folder.
        /// </summary>
        private QuickScanSettings Profile(int fileType, int fileExtension)
        {
            return new QuickScanSettings { Source = GdPictureImaging.SourceName, Path = _output, ImageName = "scan", FileType = fileType, FileExtension = fileExtension, DPI = QuickScanSettings.DPI_200 };
        }

        /// <summary>
        /// Asserts that the source opens with the profile, so a test fails here rather than later
        /// at Scan.
        /// </summary>
        private static PrinoDex.PrinoDex Scanner(QuickScanSettings profile)
        {
            var scanner = new PrinoDex.PrinoDex(false);
            Assert.True(scanner.OpenSource(profile));
            return scanner;
        }

        /// <summary>
        /// Runs the scan-then-save sequence and returns the saved paths. Callers pass 8 for
        /// bitDepth when the profile scans in grey.
        /// </summary>
        private List<string> ScanAndSave(QuickScanSettings profile, int expectedPages, int bitDepth = 24)
        {
            var scanner = Scanner(profile);
            Assert.True(scanner.Scan());
            Assert.Equal(expectedPages, scanner.GetCurrentImageCount());
            // The acquired images are only held in a private field, so reflection is used to read
            // them and check each one's bit depth before saving.
            var images = (List<ZalteTor.LanreviaImage>)typeof(PrinoDex.PrinoDex).GetField("m_oCurrentImages", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(scanner);
            Assert.All(images, image => Assert.Equal(bitDepth, scanner.Imaging.GetBitDepth(image.GetImage())));
            var files = new List<string>();
            // After a successful save the batch must be empty, so the next Scan on this scanner
            // starts from no pages.
            Assert.True(scanner.PostScanImageProcessing(files, 90, 10));
            Assert.Equal(0, scanner.GetCurrentImageCount());
            // Saved paths may carry backslashes, so they are turned into forward slashes before
            // the files are opened here.
            return files.Select(f => f.Replace('\\', '/')).ToList();
        }

        /// <summary>
        /// Pixels of a feeder page once scanned: libgdiplus reads the PNG pages at 96 dpi and the
        /// profiles scan at 200.
        /// </summary>
        private static int Scanned(int pixels) => (int)Math.Round(pixels * 200 / 96.0);

        private static Bitmap Read(string file) => (Bitmap)Image.FromStream(new MemoryStream(File.ReadAllBytes(file)));

        /// <summary>
        /// Checks listing, selecting, opening and querying the source, and that opening it is
        /// written to the log file set up first.
        /// </summary>
        [Fact]
        public void TheStandInSourceIsListedOpenedAndQueried()
        {
            var scanner = new PrinoDex.PrinoDex(false);
            string log = Path.Combine(_output, "twain.log");
            scanner.SetLogging(true, log);
            var sources = new List<string>();
            Assert.True(scanner.GetSources(sources));
            Assert.Equal(new[] { GdPictureImaging.SourceName }, sources);
            // An unknown source name must be refused, while the listed name is accepted.
            Assert.False(scanner.SelectSource("No Such Scanner"));
            Assert.True(scanner.SelectSource(GdPictureImaging.SourceName));
            Assert.True(scanner.OpenSource(GdPictureImaging.SourceName));
            Assert.Equal(GdPictureImaging.SourceName, scanner.CurrentSource);
            Assert.True(scanner.isScannerConnected(GdPictureImaging.SourceName));
            Assert.True(scanner.isScannerDuplex());
            Assert.True(scanner.isScannerDuplex(GdPictureImaging.SourceName));
            // The paper sizes must come back with exactly these layout IDs, in this order.
            Assert.Equal(new[] { 0, 1, 5, 10, 9 }, scanner.getPaperSizes().Select(p => p.LayoutID));
            Assert.True(scanner.Calibrate());
            Assert.True(scanner.Clean());
            Assert.False(scanner.NeedsCalibration());
            // Searchable PDF support is reported for a named model but not for the feeder source.
            Assert.True(scanner.SearchablePDFSupported("Kodak i1130"));
            Assert.False(scanner.SearchablePDFSupported(GdPictureImaging.SourceName));
            Assert.True(scanner.Deinitialize());
            Assert.Contains("open " + GdPictureImaging.SourceName, File.ReadAllText(log));
        }

        [Fact]
        public void ScanAcquiresEveryPageOnceAndAnEmptyFeederGivesNone()
        {
            var profile = Profile(1, QuickScanSettings.FILE_TIF);
            var scanner = Scanner(profile);
            // Scanning an empty feeder still succeeds but acquires nothing.
            Assert.True(scanner.Scan());
            Assert.Equal(0, scanner.GetCurrentImageCount());
            Feed(3);
            Assert.True(scanner.Scan());
            Assert.Equal(3, scanner.GetCurrentImageCount());
            // After a scan the session drops back to the source-open state, so the same scanner
            // can scan again.
            Assert.Equal(TwainStatus.TWAIN_SOURCE_OPEN, scanner.Imaging.TwainGetState());
        }

        [Fact]
        public void ScanTurnsPagesIntoTheProfilesGreyAndTurnsThemAsItSays()
        {
            Feed(3);
            var profile = Profile(1, QuickScanSettings.FILE_TIF);
            profile.Color = QuickScanSettings.COLOR_GRAYSCALE;
            profile.RotateDuplex = true;
            List<string> files = ScanAndSave(profile, 3, 8);
            Assert.Equal(3, files.Count);
            Bitmap[] pages = files.Select(Read).ToArray();
            // Grey output has equal channels, so red equal to blue at the page centre shows the
            // colour conversion took place.
            Assert.All(pages, p => Assert.Equal(p.GetPixel(100, 100).R, p.GetPixel(100, 100).B));
            Assert.Equal(0, pages[0].GetPixel(5, 5).R);
            // With RotateDuplex, the second page is turned 180 degrees, so its top-left mark lands
            // in the bottom-right corner. On a 417 × 625 page the test probes (412, 620) for
            // black, then (5, 5) for white. The first and third pages keep the mark at the top
            // left.
            Assert.Equal(0, pages[1].GetPixel(Scanned(200) - 5, Scanned(300) - 5).R);
            Assert.Equal(255, pages[1].GetPixel(5, 5).R);
            Assert.Equal(0, pages[2].GetPixel(5, 5).R);

            Feed(2);
            profile.RotateDuplex = false;
            profile.Angle = 90;
            // A 90 degree angle swaps the sides: a 200 × 300 feeder page comes out 625 × 417.
            Assert.All(ScanAndSave(profile, 2, 8).Select(Read), p => Assert.Equal(new Size(Scanned(300), Scanned(200)), p.Size));

            // A JPEG page whose file gives no resolution is read at 96 dpi.
            Pictures.Save(Pictures.Draw(800, 600, Color.White, g => { }), _feeder, "nodpi.jpg", ImageFormat.Jpeg);
            profile.Angle = 0;
            profile.DPI = QuickScanSettings.DPI_100;
            // At 100 dpi an 800 × 600 page read at 96 dpi scales to 800 × 100/96 ≈ 833 by 600 ×
            // 100/96 = 625.
            using (Bitmap page = Read(ScanAndSave(profile, 1, 8).Single())) Assert.Equal(new Size(833, 625), page.Size);
        }

        /// <summary>
        /// Walks the control tree depth first, so controls nested inside panels of the dialog are
        /// found too.
        /// </summary>
        private static IEnumerable<Control> All(Control parent) => parent.Controls.Cast<Control>().SelectMany(c => new[] { c }.Concat(All(c)));

        [Fact]
        public void APromptedSaveOpensOnTheProfilesTypeAndWritesTheTypeItsNameSays()
        {
            // Each case gives the profile's file type, the type text the dialog should open on,
            // the name typed in, and the bytes the written file must start with.
            var cases = new[] { (QuickScanSettings.FILE_PDF, "PDF (multi-page)", "chosen.pdf", "%PDF"), (QuickScanSettings.FILE_JPG, "JPEG", "chosen.jpg", "\xFF\xD8"), (QuickScanSettings.FILE_TIF, "TIFF", "chosen.tiff", "II*") };
            foreach (var (type, shown, name, magic) in cases)
            {
                Feed(1);
                var scanner = Scanner(Profile(QuickScanSettings.FILE_PROMPTED, type));
                Assert.True(scanner.Scan());
                string opened = null;
                // A Forms timer is used because its Tick runs on this thread's message loop, which
                // the modal Save As dialog keeps pumping while PostScanImageProcessing blocks.
                var timer = new System.Windows.Forms.Timer { Interval = 200 };
                timer.Tick += (sender, e) =>
                {
                    // The dialog may not be open yet at the first ticks, so the handler waits for
                    // a form titled "Save As" and stops the timer only once it is found.
                    Form dialog = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.Text == "Save As");
                    if (dialog == null) return;
                    timer.Stop();
                    List<Control> controls = All(dialog).ToList();
                    // The file type list is identified as the combo box with exactly four entries.
                    opened = controls.OfType<ComboBox>().First(c => c.Items.Count == 4).Text;
                    // The file name box is picked as an editable combo box of exactly the base
                    // ComboBox type, which excludes derived combo boxes.
                    controls.OfType<ComboBox>().First(c => c.GetType() == typeof(ComboBox) && c.DropDownStyle == ComboBoxStyle.DropDown).Text = Path.Combine(_output, name);
                    controls.OfType<Button>().First(c => c.Text == "Save").PerformClick();
                };
                timer.Start();
                var files = new List<string>();
                // Returns only after the handler has clicked Save and the file has been written.
                Assert.True(scanner.PostScanImageProcessing(files, 90, 10));
                timer.Dispose();
                Assert.Equal(shown, opened);
                Assert.Equal(Path.Combine(_output, name), files.Single());
                // Each byte is cast straight to a char, so the expected signature string is
                // compared byte for byte.
                Assert.StartsWith(magic, new string(File.ReadAllBytes(files[0]).Take(magic.Length).Select(b => (char)b).ToArray()));
            }
        }

        [Fact]
        public void OnePageIsSavedAsOneJpegByBothOverloads()
        {
            Feed(1);
            List<string> files = ScanAndSave(Profile(0, QuickScanSettings.FILE_JPG), 1);
            Assert.Equal(new[] { "scan.jpg" }, files.Select(Path.GetFileName));
            // The file is read back to check that its content is really JPEG and not just its
            // name.
            using (Bitmap jpeg = Read(files[0])) Assert.Equal(ImageFormat.Jpeg.Guid, jpeg.RawFormat.Guid);

            Feed(1);
            var profile = Profile(0, QuickScanSettings.FILE_PDF);
            var scanner = Scanner(profile);
            scanner.Scan();
            var saved = new List<string>();
            var ids = new Dictionary<string, PrinoDex.ScannedDL>();
            // The overload taking the ID dictionary must save the same way; with no ID layout the
            // dictionary is only passed along.
            Assert.True(scanner.PostScanImageProcessing(saved, 90, 10, ref ids));
            Assert.Equal("scan.pdf", Path.GetFileName(saved.Single().Replace('\\', '/')));
            using (var doc = PdfReader.Open(saved.Single().Replace('\\', '/'), PdfDocumentOpenMode.Import)) Assert.Equal(1, doc.PageCount);
        }

        /// <summary>
        /// Scans an ID card's front (a face) and back page into one PDF, and gives the ID entry
        /// kept under the saved file's name.
        /// </summary>
        private PrinoDex.ScannedDL ScanId(bool barcode, int angle = 0)
        {
            var profile = Profile(0, QuickScanSettings.FILE_PDF);
            // Page layout 1 saves the whole batch into one PDF, as the test on multi-page PDFs
            // below shows.
            profile.PageLayout = 1;
            profile.PerformBarcode2d = barcode;
            profile.Barcode2dFaceDetect = true;
            var writer = new ZXing.BarcodeWriter { Format = ZXing.BarcodeFormat.PDF_417, Options = new ZXing.Common.EncodingOptions { Width = 360, Height = 120, Margin = 10 } };
            using (Bitmap code = writer.Write("DAQ D1234567"))
            {
                // For a 90 degree turn the barcode's width and height swap, and each side gets 20
                // pixels of margin on both edges.
                int width = angle == 0 ? code.Width + 40 : code.Height + 40;
                Pictures.Save(Pictures.Card(), _feeder, "1front" + Path.GetRandomFileName() + ".png", ImageFormat.Png);
                Pictures.Save(Pictures.Draw(width, angle == 0 ? code.Height + 40 : code.Width + 40, Color.White, g =>
                {
                    // Turning by 90 about the origin moves the drawing to negative x, so shifting
                    // the origin right by the canvas width brings it back into view.
                    g.TranslateTransform(angle == 0 ? 0 : width, 0);
                    g.RotateTransform(angle);
                    g.DrawImage(code, 20, 20, code.Width, code.Height);
                }), _feeder, "2back" + Path.GetRandomFileName() + ".png", ImageFormat.Png);
            }
            var scanner = Scanner(profile);
            Assert.True(scanner.Scan());
            var files = new List<string>();
            var ids = new Dictionary<string, PrinoDex.ScannedDL>();
            Assert.True(scanner.PostScanImageProcessing(files, 90, 10, ref ids));
            // The dictionary must hold exactly one entry, keyed by the path of the saved file.
            Assert.Equal(files, ids.Keys);
            return ids[files.Single()];
        }

        [Fact]
        public void AnIdScanKeepsTheBarcodeTheFaceAndTheFrontPageUnderTheSavedFilesName()
        {
            PrinoDex.ScannedDL id = ScanId(true);
            Assert.Equal("DAQ D1234567", id.ScanIdXmlBarcodeString);
            // The barcode is found on the upright back page without turning it.
            Assert.Equal(0, id.ScanIdRotatedAngle);
            Assert.NotNull(id.ScanIdFaceImageByte);
            using (Bitmap front = (Bitmap)Image.FromStream(new MemoryStream(id.ScanIdImageByte)))
                Assert.Equal(new Size(Scanned(320), Scanned(200)), front.Size);

            id = ScanId(true, 90);
            Assert.Equal("DAQ D1234567", id.ScanIdXmlBarcodeString);
            // For a barcode drawn sideways, either quarter turn is accepted as the angle it was
            // found at.
            Assert.Contains(id.ScanIdRotatedAngle, new[] { 90, 270 });

            id = ScanId(false);
            // With barcode reading off, the entry keeps an empty barcode string and no face image.
            Assert.Equal("", id.ScanIdXmlBarcodeString);
            Assert.Null(id.ScanIdFaceImageByte);
        }

        [Fact]
        public void PagesAreSavedOneFilePerPageOrAsOneMultiPagePdf()
        {
            Feed(3);
            List<string> files = ScanAndSave(Profile(1, QuickScanSettings.FILE_TIF), 3);
            Assert.Equal(3, files.Count);
            // Per-page names start with scan and end with the page's index, 1 to 3, before the
            // .tiff extension.
            Assert.All(files, f => Assert.Matches(@"scan_\d\d_\d\d_\d{8}_[123]\.tiff$", f));

            Feed(3);
            var profile = Profile(0, QuickScanSettings.FILE_PDF);
            profile.PageLayout = 1;
            files = ScanAndSave(profile, 3);
            Assert.Equal(new[] { "scan.pdf" }, files.Select(Path.GetFileName));
            // PdfSharp's import mode only reads the file, and here it counts the pages written.
            using (var doc = PdfReader.Open(files[0], PdfDocumentOpenMode.Import)) Assert.Equal(3, doc.PageCount);
        }

        [Fact]
        public void ASearchablePdfProfileWritesOnePdfWhoseTextReadsBack()
        {
            foreach (string word in new[] { "INVOICE", "RECEIPT" })
                Feed(1, () => Pictures.Draw(1200, 400, Color.White, g =>
                {
                    using (var font = new Font(FontFamily.GenericSansSerif, 40, System.Drawing.FontStyle.Bold))
                        g.DrawString(word, font, Brushes.Black, 60, 120);
                }));
            // Two pages, each with one word drawn large enough to be recognised, go into one
            // searchable PDF.
            List<string> files = ScanAndSave(Profile(0, QuickScanSettings.FILE_SEARCHABLE_PDF), 2);
            Assert.Equal(new[] { "scan.pdf" }, files.Select(Path.GetFileName));
            string text = SearchablePdfTests.PdfText(files[0]);
            Assert.Contains("INVOICE", text);
            Assert.Contains("RECEIPT", text);

            // A batch that acquired no page saves nothing.
            var ids = new Dictionary<string, PrinoDex.ScannedDL>();
            // A scanner that was opened but never scanned has an empty batch, so the save reports
            // failure and adds no ID entry.
            Assert.False(Scanner(Profile(0, QuickScanSettings.FILE_SEARCHABLE_PDF)).PostScanImageProcessing(new List<string>(), 90, 10, ref ids));
            Assert.Empty(ids);
        }

        [Fact]
        public void RowsAndColumnsCompileThePagesIntoOneImage()
        {
            Feed(4);
            var profile = Profile(0, QuickScanSettings.FILE_TIF);
            profile.UseRowsCols = true;
            profile.Rows = 2;
            profile.Columns = 2;
            List<string> files = ScanAndSave(profile, 4);
            // Two columns by two rows of 417 × 625 pages make an 834 × 1250 sheet.
            using (Bitmap sheet = Read(files.Single())) Assert.Equal(new Size(2 * Scanned(200), 2 * Scanned(300)), sheet.Size);
        }

        [Fact]
        public void BatchNumberingContinuesAfterTheFilesThere()
        {
            File.WriteAllText(Path.Combine(_output, "scan3.pdf"), "");
            File.WriteAllText(Path.Combine(_output, "scan10.tiff"), "");
            Feed(1);
            // Numbering looks past every extension: the highest number present is 10 (from
            // scan10.tiff), so the new file becomes scan11.jpg.
            Assert.Equal(new[] { "scan11.jpg" }, ScanAndSave(Profile(2, QuickScanSettings.FILE_JPG), 1).Select(Path.GetFileName));
        }

        [Fact]
        public void DeskewAutoCropAndAutoCorrectWorkOnTheScannedPages()
        {
            // A grey 280 × 200 sheet inside a black border gives deskew and auto-crop an edge to
            // find.
            Feed(1, () => Pictures.Draw(400, 300, Color.Black, g => g.FillRectangle(new SolidBrush(Color.FromArgb(180, 180, 180)), 60, 50, 280, 200)));
            var profile = Profile(0, QuickScanSettings.FILE_TIF);
            profile.Deskew = profile.AutoCrop = profile.AutoCorrect = true;
            using (Bitmap page = Read(ScanAndSave(profile, 1).Single()))
            {
                // The crop should keep the sheet, 280 × 200/96 ≈ 583 wide and 417 high, allowing
                // up to 8 pixels lost to the border and 2 gained.
                Assert.InRange(page.Width, Scanned(280) - 8, Scanned(280) + 2);
                Assert.InRange(page.Height, Scanned(200) - 8, Scanned(200) + 2);
                // Auto-correct stretches the sheet's grey of 180, now the lightest part left, to
                // full white.
                Assert.Equal(255, page.GetPixel(page.Width / 2, page.Height / 2).R);
            }
        }

        [Fact]
        public void PagesCachedToDiskKeepTheirChanges()
        {
            // Two tones only, 160 on the left half and 90 on the right, so auto-correct should
            // push them to the two ends of the range.
            Feed(2, () => Pictures.Draw(200, 300, Color.FromArgb(90, 90, 90), g => g.FillRectangle(new SolidBrush(Color.FromArgb(160, 160, 160)), 0, 0, 100, 300)));
            var profile = Profile(1, QuickScanSettings.FILE_TIF);
            profile.AutoCorrect = true;
            var scanner = Scanner(profile);
            // With disk caching on, the test checks that the corrected pixels are what gets saved.
            scanner.SetCacheToDisk(true);
            Assert.True(scanner.Scan());
            var files = new List<string>();
            Assert.True(scanner.PostScanImageProcessing(files, 90, 10));
            foreach (string file in files)
                using (Bitmap page = Read(file.Replace('\\', '/')))
                {
                    Assert.InRange(page.GetPixel(Scanned(50), 150).R, 245, 255);
                    // Scanned(150) is 312.5 before rounding, and Math.Round rounds halves to even,
                    // giving 312. That is still inside the right half of a 417-wide page.
                    Assert.InRange(page.GetPixel(Scanned(150), 150).R, 0, 10);
                }
        }

        [Fact]
        public void TheTimedLoopFinalizesScannedPagesUntilStopped()
        {
            Feed(2);
            // ScanEvery is 1, so the loop tries another scan every second once StartScan is
            // called.
            var scanner = new PrinoDex.PrinoDex(false) { AutoScan = true, ScanEvery = 1 };
            scanner.SetCurrentSetting(Profile(1, QuickScanSettings.FILE_TIF));
            var finalized = new ManualResetEventSlim();
            scanner.FinalizeImagesCallback += (invoke, done) => finalized.Set();
            scanner.StartScan();
            // Waits up to 15 seconds for the first batch to be finalized; both fed pages must be
            // in it and ready to save.
            Assert.True(finalized.Wait(15000));
            Assert.Equal(2, scanner.GetCurrentImageCount());
            Assert.True(scanner.IsReadyToSave());
            scanner.StopAutoScanning();
            // Stopping may take effect asynchronously, so the test polls for up to 2 seconds for
            // AutoScan to clear.
            for (int i = 0; i < 20 && scanner.AutoScan; i++) Thread.Sleep(100);
            Assert.False(scanner.AutoScan);
            Feed(1);
            Thread.Sleep(3000);
            // A page fed after stopping must stay unscanned through three seconds that would have
            // spanned several loop ticks.
            Assert.Equal(2, scanner.GetCurrentImageCount());
        }

        [Fact]
        public void As4lModeWithoutAutoScanScansOnceAndFinishes()
        {
            Feed(2);
            // With the third argument true and AutoScan left off, StartScan scans once and calls
            // FinishScanCallback before it returns. The count is therefore checked right after the
            // call, without waiting.
            var scanner = new PrinoDex.PrinoDex(false, "", true);
            scanner.SetCurrentSetting(Profile(1, QuickScanSettings.FILE_TIF));
            int finished = 0;
            scanner.FinishScanCallback += () => finished++;
            scanner.StartScan();
            Assert.Equal(1, finished);
            Assert.Equal(2, scanner.GetCurrentImageCount());
        }
    }
}
