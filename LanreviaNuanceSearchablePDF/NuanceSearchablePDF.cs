using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using PdfSharp.Pdf;
using PdfSharp.Pdf.IO;

namespace LanreviaNuanceSearchablePDF
{
    /// <summary>
    /// Makes a PDF searchable in place: each page is rendered (pdftoppm), read by the OCR engine
    /// (tesseract) into a PDF page that carries its text layer, and the pages are joined in order
    /// (PDFsharp) into the file. When any step fails the original file is left as it was.
    /// </summary>
    public static class NuanceSearchablePDF
    {
        private const int RenderDpi = 300;

        private static bool Run(string program, string arguments)
        {
            var info = new ProcessStartInfo(program, arguments) { UseShellExecute = false, CreateNoWindow = true, RedirectStandardOutput = true, RedirectStandardError = true };
            using (Process process = Process.Start(info))
            {
                process.StandardError.ReadToEndAsync();
                process.StandardOutput.ReadToEnd();
                process.WaitForExit();
                return process.ExitCode == 0;
            }
        }

        public static bool ConvertToSearchablePDFInPlace(string path)
        {
            string work = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            // The programs run outside the runtime, so they get the path with this system's separator.
            string file = path.Replace('\\', Path.DirectorySeparatorChar);
            try
            {
                Directory.CreateDirectory(work);
                if (!Run("pdftoppm", string.Format("-r {0} -png \"{1}\" \"{2}\"", RenderDpi, file, Path.Combine(work, "page"))))
                    return false;
                string[] pages = Directory.GetFiles(work, "page*.png").OrderBy(p => p, StringComparer.Ordinal).ToArray();
                if (pages.Length == 0)
                    return false;
                using (var output = new PdfDocument())
                {
                    foreach (string page in pages)
                    {
                        string ocrBase = Path.ChangeExtension(page, null) + "-ocr";
                        if (!Run("tesseract", string.Format("\"{0}\" \"{1}\" --dpi {2} pdf", page, ocrBase, RenderDpi)))
                            return false;
                        using (PdfDocument ocr = PdfReader.Open(ocrBase + ".pdf", PdfDocumentOpenMode.Import))
                            foreach (PdfPage ocrPage in ocr.Pages)
                                output.AddPage(ocrPage);
                    }
                    string joined = Path.Combine(work, "searchable.pdf");
                    output.Save(joined);
                    File.Copy(joined, path, true);
                }
                return true;
            }
            catch (Exception ex)
            {
                LanreviaLogHandler.LogHandler.LogError(ex);
                return false;
            }
            finally
            {
                try { Directory.Delete(work, true); } catch (Exception) { }
            }
        }
    }
}
