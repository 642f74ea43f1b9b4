/*
 * Connects the program to Dropbox on a shared settings dictionary, building a DropboxCredential
 * from it on every call. GetAuthorizationUrl gives the consent address. ServiceAuthorizedStatus
 * exchanges the returned code at the token endpoint, saves the token and reads the email through
 * Post. AuthorizeAndUpload and RevokeServiceAccess use Post with the stored token against the
 * content and API endpoints. The class holds no state, and every network wait blocks.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using LanreviaLogHandler;

namespace LanreviaDropboxService
{
    /// <summary>
    /// Dropbox sign-in (OAuth 2 code flow), the account's email, upload into the app folder and
    /// revoke, over Dropbox's HTTP API at the addresses DropboxCredential reads.
    /// </summary>
    public class DropboxAuthorization
    {
        public static bool IsServiceAuthorized(Dictionary<string, string> dicSettings)
        {
            // Safe for null settings: DropboxCredential then holds no token, so the result is
            // false.
            return new DropboxCredential(dicSettings).IsCredentialsAvailable();
        }

        public static string GetAuthorizationUrl(Dictionary<string, string> dicSettings)
        {
            var credential = new DropboxCredential(dicSettings);
            // redirect_uri is appended only when set, and the token request below uses the same
            // condition so the two stay matched.
            string url = credential.AuthorizationEndpoint + "?response_type=code&client_id=" + Uri.EscapeDataString(credential.AppKey ?? string.Empty);
            if (!string.IsNullOrEmpty(credential.RedirectUrl))
                url += "&redirect_uri=" + Uri.EscapeDataString(credential.RedirectUrl);
            return url;
        }

        private static HttpResponseMessage Post(string url, string accessToken, HttpContent content)
        {
            using (var httpClient = new HttpClient())
            {
                httpClient.DefaultRequestHeaders.Add("Authorization", "Bearer " + accessToken);
                // The response is returned after the client is disposed; PostAsync has already
                // buffered its content, so callers can still read it.
                return httpClient.PostAsync(url, content).Result;
            }
        }

        /// <summary>
        /// With a true status, trades the code for an access token, stores it, and reads the
        /// account's email.
        /// </summary>
        public static Dictionary<string, string> ServiceAuthorizedStatus(string code, bool status, Dictionary<string, string> dicSettings, out string emailAddress)
        {
            emailAddress = string.Empty;
            // A false status, an empty code or null settings returns the input unchanged without
            // any request.
            if (!status || string.IsNullOrEmpty(code) || dicSettings == null)
                return dicSettings;
            try
            {
                var credential = new DropboxCredential(dicSettings);
                var form = new Dictionary<string, string>
                {
                    { "code", code },
                    { "grant_type", "authorization_code" },
                    { "client_id", credential.AppKey ?? string.Empty },
                    { "client_secret", credential.AppSecret ?? string.Empty }
                };
                if (!string.IsNullOrEmpty(credential.RedirectUrl))
                    form.Add("redirect_uri", credential.RedirectUrl);
                using (var httpClient = new HttpClient())
                {
                    HttpResponseMessage result = httpClient.PostAsync(credential.TokenEndpoint, new FormUrlEncodedContent(form)).Result;
                    if (result.StatusCode != HttpStatusCode.OK)
                        return dicSettings;
                    // SaveCredentials ignores a missing or empty access_token, so a reply without
                    // one leaves the account signed out.
                    credential.SaveCredentials((string)JObject.Parse(result.Content.ReadAsStringAsync().Result)["access_token"]);
                }
                // get_current_account takes no arguments, so the JSON body is the literal null.
                HttpResponseMessage account = Post(credential.ApiEndpoint + "/users/get_current_account", credential.AccessToken, new StringContent("null", Encoding.UTF8, "application/json"));
                if (account.StatusCode == HttpStatusCode.OK)
                    emailAddress = (string)JObject.Parse(account.Content.ReadAsStringAsync().Result)["email"];
            }
            catch (Exception ex)
            {
                LogHandler.LogError(ex);
            }
            return dicSettings;
        }

        /// <summary>
        /// Uploads the file under its name into the app folder; a name already there is kept and
        /// the new file renamed by the service.
        /// </summary>
        public static bool AuthorizeAndUpload(string file, Dictionary<string, string> dicSettings)
        {
            var credential = new DropboxCredential(dicSettings);
            // Without a token or an existing file, no request is made.
            if (!credential.IsCredentialsAvailable() || !File.Exists(file))
                return false;
            var content = new ByteArrayContent(File.ReadAllBytes(file));
            content.Headers.ContentType = new System.Net.Http.Headers.MediaTypeHeaderValue("application/octet-stream");
            // Dropbox-API-Arg places the file at the app root under its own name. Mode add with
            // autorename gives a name clash a renamed copy instead of overwriting. For example,
            // C:\scans\a.pdf goes to /a.pdf.
            content.Headers.Add("Dropbox-API-Arg", JsonConvert.SerializeObject(new { path = "/" + Path.GetFileName(file), mode = "add", autorename = true, mute = false }));
            return Post(credential.ContentEndpoint + "/files/upload", credential.AccessToken, content).StatusCode == HttpStatusCode.OK;
        }

        public static Dictionary<string, string> RevokeServiceAccess(Dictionary<string, string> dicSettings)
        {
            if (dicSettings == null)
                return null;
            var credential = new DropboxCredential(dicSettings);
            try
            {
                // The revoke reply is not checked; only a thrown error is logged.
                Post(credential.ApiEndpoint + "/auth/token/revoke", credential.AccessToken, new StringContent("null", Encoding.UTF8, "application/json"));
            }
            catch (Exception ex)
            {
                LogHandler.LogError(ex);
            }
            // The local token is cleared whether or not the revoke succeeded.
            return credential.ClearCredentials();
        }
    }
}
