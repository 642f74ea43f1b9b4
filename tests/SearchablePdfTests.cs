/*
 * Tests the searchable PDF writer by drawing pages with one word each, saving them, and reading
 * the text back with the pdftotext program. The tests check the page count, that the words come
 * back in page order, and that empty input, a failed conversion or a file that is not a PDF leaves
 * no new or changed file. PdfText is also used by the scanning tests.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using LanreviaNuanceSearchablePDF;
using PdfSharp.Pdf.IO;
using Xunit;
using ZalteTorClass = ZalteTor.ZalteTor;

namespace Tests
{
    public class SearchablePdfTests
    {
        private readonly ZalteTorClass _zalteTor = new ZalteTorClass();
        private readonly string _dir = Pictures.NewFolder();

        /// <summary>
        /// Each word is drawn in large bold type on a white 1200 × 400 page, so it can be
        /// recognised as text.
        /// </summary>
        private List<ZalteTor.LanreviaImage> Pages(params string[] words)
        {
            return words.Select(word =>
            {
                var image = new ZalteTor.LanreviaImage(_zalteTor.Imaging);
                image.CreateImage(_zalteTor.Imaging.CreateGdPictureImageFromBitmap(Pictures.Draw(1200, 400, Color.White, g =>
                {
                    using (var font = new Font(FontFamily.GenericSansSerif, 40, FontStyle.Bold))
                        g.DrawString(word, font, Brushes.Black, 60, 120);
                })), false);
                return image;
            }).ToList();
        }

        public static string PdfText(string pdf)
        {
            // The "-" argument makes pdftotext write to standard output, which is read to the end
            // here.
            var info = new ProcessStartInfo("pdftotext", "\"" + pdf + "\" -") { UseShellExecute = false, RedirectStandardOutput = true };
            using (Process p = Process.Start(info))
                return p.StandardOutput.ReadToEnd();
        }

        [Fact]
        public void SaveNuanceSearchablePdfWritesPagesWhoseTextReadsBack()
        {
            string pdf = Path.Combine(_dir, "searchable.pdf");
            Assert.True(_zalteTor.SaveNuanceSearchablePDF(Pages("INVOICE", "RECEIPT"), pdf));
            using (var doc = PdfReader.Open(pdf, PdfDocumentOpenMode.Import))
                Assert.Equal(2, doc.PageCount);
            string text = PdfText(pdf);
            Assert.Contains("INVOICE", text);
            Assert.Contains("RECEIPT", text);
            // The first word must come before the second, so the pages keep the order of the list.
            Assert.True(text.IndexOf("INVOICE") < text.IndexOf("RECEIPT"));

            // An empty page list is refused, and no file is created.
            Assert.False(_zalteTor.SaveNuanceSearchablePDF(new List<ZalteTor.LanreviaImage>(), Path.Combine(_dir, "empty.pdf")));
            Assert.False(File.Exists(Path.Combine(_dir, "empty.pdf")));
        }

        [Fact]
        public void AFailedConversionLeavesNoFileBehind()
        {
            string path = Environment.GetEnvironmentVariable("PATH");
            try
            {
                // With PATH holding only the empty test folder, no program can be found there, so
                // the conversion must fail. PATH is restored in finally because the environment is
                // shared by the whole process, including the pdftotext call in other tests.
                Environment.SetEnvironmentVariable("PATH", _dir);
                Assert.False(_zalteTor.SaveNuanceSearchablePDF(Pages("NOTHING"), Path.Combine(_dir, "failed.pdf")));
            }
            finally
            {
                Environment.SetEnvironmentVariable("PATH", path);
            }
            Assert.False(File.Exists(Path.Combine(_dir, "failed.pdf")));
        }

        [Fact]
        public void AFileThatIsNoPdfIsLeftAsItWas()
        {
            string file = Path.Combine(_dir, "not.pdf");
            File.WriteAllText(file, "not a pdf");
            // In-place conversion must refuse a file that is not a PDF and leave its text
            // unchanged.
            Assert.False(NuanceSearchablePDF.ConvertToSearchablePDFInPlace(file));
            Assert.Equal("not a pdf", File.ReadAllText(file));
        }
    }
}
