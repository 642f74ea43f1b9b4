using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Web;
using LanvaNia.Box;
using PritaTra;

namespace ScanAndUpload
{
    /// <summary>
    /// Scans the stand-in scanner's feeder with a profile, saves the pages by that profile, and
    /// uploads the saved files to Box (the cloud stand-in, as App.config points it).
    /// Usage: ScanAndUpload.exe output-folder
    /// </summary>
    public static class Program
    {
        public static int Main(string[] args)
        {
            var profile = new QuickScanSettings
            {
                Source = "Stand-in Feeder Scanner",
                Path = args[0],
                ImageName = "scan",
                FileType = 0,
                FileExtension = QuickScanSettings.FILE_PDF,
                PageLayout = 1,
                DPI = QuickScanSettings.DPI_200,
                AutoCorrect = true
            };
            var scanner = new PrinoDex.PrinoDex(false);
            if (!scanner.OpenSource(profile) || !scanner.Scan())
            {
                Console.WriteLine("Scan failed: " + scanner.LastError);
                return 1;
            }
            Console.WriteLine("Scanned " + scanner.GetCurrentImageCount() + " page(s)");
            var files = new List<string>();
            scanner.PostScanImageProcessing(files, 90, 10);
            scanner.Deinitialize();

            var box = new LanreviaBox();
            LanreviaBox.LoadUpBoxCustomSettings(new Dictionary<string, string>
            {
                { "BoxClientID", "example-client" }, { "BoxClientSecret", "example-secret" },
                { "Cloud_BoxAccessToken", "" }, { "Cloud_BoxRefreshToken", "" }, { "Cloud_BoxTokenIssued", "" }
            });
            // The user's browser would open this address and consent; here it is fetched directly.
            using (var browser = new HttpClient())
            {
                string page = browser.GetStringAsync(box.GetBoxServiceAuthorizationURL()).Result;
                int start = page.IndexOf("code=") + 5;
                box.BoxAuthenticatedCodes(HttpUtility.UrlDecode(page.Substring(start, page.IndexOf('<', start) - start)));
            }
            Console.WriteLine("Signed in to Box as " + LanreviaBox.GetCurrentUserName());
            foreach (string file in files)
                Console.WriteLine("Saved " + file + (box.BoxUpload(file) ? ", uploaded to Box" : ", upload failed"));
            return 0;
        }
    }
}
