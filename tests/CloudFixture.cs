/*
 * Starts a CloudServer on a free loopback port, with a random temporary store directory and the
 * test account's email. It gives tests helpers to build server URLs, locate stored uploads, create
 * local files and follow the consent step of sign-in. Through IClassFixture, one instance serves
 * all tests in a class and is disposed after them. The assembly attribute turns off parallel test
 * runs, so tests touching static settings do not interleave.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Web;
using CloudStandIn;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    /// <summary>
    /// The cloud stand-in server on a free port of this machine, with a fresh store.
    /// </summary>
    public class CloudFixture : IDisposable
    {
        public const string Email = "scanner.user@example.com";
        public readonly string Store = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
        public readonly CloudServer Server;

        public CloudFixture()
        {
            // Port zero lets the operating system choose a free port. The probe is stopped at once
            // so that the server can bind that port.
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            Server = new CloudServer(port, Store, Email);
            Server.Start();
        }

        public string Url(string path) => Server.BaseUrl + path;

        public string Stored(string service, string name) => Path.Combine(Store, service, name);

        /// <summary>
        /// What a user's browser gets at the sign-in address: the values of the redirect, or of
        /// the consent page's title.
        /// </summary>
        public System.Collections.Specialized.NameValueCollection Consent(string url)
        {
            // Redirects are not followed, so the Location header of the consent response can be
            // read directly.
            using (var client = new HttpClient(new HttpClientHandler { AllowAutoRedirect = false }))
            {
                HttpResponseMessage response = client.GetAsync(url).Result;
                // A redirect carries the values in its query string. Otherwise they are taken from
                // the page title that follows the word Success and a space.
                if (response.Headers.Location != null)
                    return HttpUtility.ParseQueryString(response.Headers.Location.Query);
                string page = response.Content.ReadAsStringAsync().Result;
                // 15 is the length of "<title>Success ", so start points just past that marker and
                // the substring runs up to "</title>".
                int start = page.IndexOf("<title>Success ") + 15;
                return HttpUtility.ParseQueryString(page.Substring(start, page.IndexOf("</title>") - start));
            }
        }

        public string NewFile(string name, string text)
        {
            // Each file gets its own random directory, so two files with the same name, as the Box
            // upload test needs, do not overwrite each other.
            string dir = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            Directory.CreateDirectory(dir);
            File.WriteAllText(Path.Combine(dir, name), text);
            return Path.Combine(dir, name);
        }

        public void Dispose() => Server.Dispose();
    }
}
