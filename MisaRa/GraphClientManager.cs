using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using Newtonsoft.Json.Linq;

namespace MisaRa
{
    /// <summary>
    /// The one Graph client of the program: the access token it calls with, the signed-in user's
    /// email, and file upload to a drive address.
    /// </summary>
    public static class GraphClientManager
    {
        private static string _accessToken;

        public static bool IsClientReady()
        {
            return !string.IsNullOrEmpty(_accessToken);
        }

        public static void InitializeClient(string accessToken)
        {
            _accessToken = accessToken;
        }

        public static void ResetClient()
        {
            _accessToken = null;
        }

        private static HttpClient CreateClient()
        {
            var httpClient = new HttpClient();
            httpClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", _accessToken);
            return httpClient;
        }

        /// <summary>
        /// The mail address of Graph's me, else its user principal name; empty when not ready.
        /// </summary>
        public static string GetUserEmail()
        {
            if (!IsClientReady())
                return string.Empty;
            using (HttpClient httpClient = CreateClient())
            {
                HttpResponseMessage result = httpClient.GetAsync(Properties.Settings.Default.OneDriveGraphUrl + "v1.0/me").Result;
                if (result.StatusCode != HttpStatusCode.OK)
                    return string.Empty;
                JObject me = JObject.Parse(result.Content.ReadAsStringAsync().Result);
                return (string)me["mail"] ?? (string)me["userPrincipalName"] ?? string.Empty;
            }
        }

        /// <summary>
        /// Puts the content at the drive root under the name, below the drive address given.
        /// </summary>
        public static bool UploadFile(string driveUrl, string fileName, byte[] content)
        {
            if (!IsClientReady())
                return false;
            using (HttpClient httpClient = CreateClient())
            {
                var body = new ByteArrayContent(content);
                body.Headers.ContentType = new MediaTypeHeaderValue("application/octet-stream");
                HttpResponseMessage result = httpClient.PutAsync(driveUrl + "/root:/" + System.Uri.EscapeDataString(fileName) + ":/content", body).Result;
                return result.StatusCode == HttpStatusCode.Created || result.StatusCode == HttpStatusCode.OK;
            }
        }
    }
}
