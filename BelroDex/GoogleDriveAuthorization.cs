/*
 * Runs the Google Drive sign-in and upload on a settings dictionary. GetServiceAuthorizationUrl
 * builds the consent address from ApplicationCredential. ServiceAuthorizationTokens trades the
 * returned code for tokens through RequestTokens, saves them with ResponseCredential and then
 * looks up the email. AuthorizeAndUpload refreshes an expired token the same way before posting
 * the file. RevokeAccess asks the revoke endpoint to drop the token, then clears it locally. The
 * class keeps no state of its own: each public method builds its credential anew from the
 * dictionary it is given, and every network call blocks on .Result or .Wait().
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using BelroDex.Authorization;
using LanreviaLogHandler;

namespace BelroDex
{
    /// <summary>
    /// Google Drive sign-in (OAuth 2), the account's email, upload and revoke on the settings that
    /// ApplicationCredential and ResponseCredential read and write. The Drive upload,
    /// user-information and revoke addresses are settings keys too, Google's own addresses standing
    /// for a missing key.
    /// </summary>
    public class GoogleDriveAuthorization
    {
        public const string GOOGLE_DRIVE_SERVICE_UPLOAD_ENDPOINT = "GoogleDriveUploadEndpoint";

        public const string GOOGLE_DRIVE_SERVICE_USER_INFO_ENDPOINT = "GoogleDriveUserInfoEndpoint";

        public const string GOOGLE_DRIVE_SERVICE_REVOKE_ENDPOINT = "GoogleDriveRevokeEndpoint";

        /// <summary>
        /// Falls back to defaultValue only when the key is absent; a key present with an empty
        /// value is returned as it is, not replaced by the default.
        /// </summary>
        private static string Setting(Dictionary<string, string> dicSettings, string key, string defaultValue)
        {
            return dicSettings.ContainsKey(key) ? dicSettings[key] : defaultValue;
        }

        /// <summary>
        /// Builds a ResponseCredential over the dictionary and loads its stored values, so the
        /// token and expiry properties are filled before any caller reads them.
        /// </summary>
        private static ResponseCredential LoadCredential(Dictionary<string, string> dicSettings)
        {
            var credential = new ResponseCredential(dicSettings);
            credential.LoadCredentials();
            return credential;
        }

        public static bool IsServiceAuthorized(Dictionary<string, string> dicSettings)
        {
            // Short-circuits on a null dictionary so LoadCredential is never handed null.
            return dicSettings != null && LoadCredential(dicSettings).IsServiceAuthorizationCredentialsAvailable();
        }

        public static string GetServiceAuthorizationUrl(Dictionary<string, string> dicSettings)
        {
            if (dicSettings == null)
                return string.Empty;
            var app = new ApplicationCredential(dicSettings);
            return app.ServiceAuthEndPoint
                + "?client_id=" + Uri.EscapeDataString(app.ClinetId ?? string.Empty)
                + "&redirect_uri=" + Uri.EscapeDataString(app.RedirectUri == null ? string.Empty : app.RedirectUri.OriginalString)
                + "&response_type=" + Uri.EscapeDataString(app.ResponseType ?? string.Empty)
                + "&scope=" + Uri.EscapeDataString(app.DriveApiScope ?? string.Empty);
        }

        /// <summary>
        /// Posts a form to the token endpoint; the reply's JSON, or null when the status is not OK.
        /// </summary>
        private static JObject RequestTokens(ApplicationCredential app, params string[] nameValues)
        {
            // The client id and secret lead every token request; callers append their
            // grant-specific fields after them.
            var form = new List<KeyValuePair<string, string>>
            {
                new KeyValuePair<string, string>("client_id", app.ClinetId ?? string.Empty),
                new KeyValuePair<string, string>("client_secret", app.ClientSecret ?? string.Empty)
            };
            // nameValues is read in pairs, so its length must be even: ("code", c, "grant_type",
            // g) adds two fields, while an odd count throws IndexOutOfRangeException on the last
            // name.
            for (int i = 0; i < nameValues.Length; i += 2)
                form.Add(new KeyValuePair<string, string>(nameValues[i], nameValues[i + 1]));
            using (var httpClient = new HttpClient())
            {
                // Blocks on the post. Any status other than 200, including other 2xx codes, yields
                // null, while network errors still throw out of this method to the caller.
                HttpResponseMessage result = httpClient.PostAsync(app.ServiceTokenEndPoint, new FormUrlEncodedContent(form)).Result;
                return result.StatusCode == HttpStatusCode.OK ? JObject.Parse(result.Content.ReadAsStringAsync().Result) : null;
            }
        }

        public static Dictionary<string, string> ServiceAuthorizationTokens(Dictionary<string, string> dicSettings, out string emailAddress, string code)
        {
            // Set first so the out value is empty on every return path, including the null return
            // and any caught exception.
            emailAddress = string.Empty;
            if (dicSettings == null)
                return null;
            try
            {
                var credential = LoadCredential(dicSettings);
                var app = credential.ApiCredential;
                // The grant type comes from settings under the ResponseCredential key, defaulting
                // to authorization_code.
                JObject tokens = RequestTokens(app, "code", code,
                    "redirect_uri", app.RedirectUri == null ? string.Empty : app.RedirectUri.OriginalString,
                    "grant_type", Setting(dicSettings, ResponseCredential.GOOGLE_DRIVE_SERVICE_GRANT_AUTHORIZATION_TYPE, "authorization_code"));
                // A refused exchange returns the dictionary untouched and leaves emailAddress
                // empty.
                if (tokens == null)
                    return dicSettings;
                // Tokens are saved, with the current local time as a string, before the email
                // lookup, so a failed lookup does not undo the sign-in. A field missing from the
                // JSON is cast to null.
                credential.SaveCredentials((string)tokens["access_token"], (string)tokens["refresh_token"], DateTime.Now.ToString());

                using (var httpClient = new HttpClient())
                {
                    httpClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", credential.AccessToken);
                    // Only a 200 reply is parsed for the email; any other status leaves it empty.
                    HttpResponseMessage result = httpClient.GetAsync(Setting(dicSettings, GOOGLE_DRIVE_SERVICE_USER_INFO_ENDPOINT, "https://www.googleapis.com/oauth2/v2/userinfo")).Result;
                    if (result.StatusCode == HttpStatusCode.OK)
                        emailAddress = (string)JObject.Parse(result.Content.ReadAsStringAsync().Result)["email"];
                }
            }
            catch (Exception ex)
            {
                // Errors are logged and swallowed, so the caller gets the dictionary back just as
                // after a refusal.
                LogHandler.LogError(ex);
            }
            return dicSettings;
        }

        /// <summary>
        /// Refreshes an expired access token first, then uploads the file to Drive under its name
        /// (a multipart upload of its metadata and content).
        /// </summary>
        public static bool AuthorizeAndUpload(Dictionary<string, string> dicSettings, string path, string fileName, string applicationName)
        {
            if (!IsServiceAuthorized(dicSettings))
                return false;
            var credential = LoadCredential(dicSettings);
            // Refreshes when the stored expiry is at or before the local time now.
            if (DateTime.Now >= credential.AccessTokenExpiration)
            {
                // A refused refresh fails the upload at once; the old, expired token is not tried.
                JObject tokens = RequestTokens(credential.ApiCredential, "refresh_token", credential.RefreshToken,
                    "grant_type", Setting(dicSettings, ResponseCredential.GOOGLE_DRIVE_SERVICE_GRANT_REFRESH_TYPE, "refresh_token"));
                if (tokens == null)
                    return false;
                credential.RefreshAccessToken((string)tokens["access_token"], DateTime.Now.ToString());
            }

            // The body is multipart/related, with the JSON metadata naming the file first and the
            // raw bytes second, in the order the Drive multipart upload reads them.
            var content = new MultipartContent("related");
            content.Add(new StringContent(JsonConvert.SerializeObject(new { name = fileName }), Encoding.UTF8, "application/json"));
            // The whole file is read into memory; this method has no try, so a missing path throws
            // out of it.
            var media = new ByteArrayContent(File.ReadAllBytes(path));
            media.Headers.ContentType = new MediaTypeHeaderValue("application/octet-stream");
            content.Add(media);
            using (var httpClient = new HttpClient())
            {
                httpClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", credential.AccessToken);
                // TryParseAdd skips an application name that is not a valid product token instead
                // of throwing.
                httpClient.DefaultRequestHeaders.UserAgent.TryParseAdd(applicationName);
                string url = Setting(dicSettings, GOOGLE_DRIVE_SERVICE_UPLOAD_ENDPOINT, "https://www.googleapis.com/upload/drive/v3/files?uploadType=multipart");
                // Only a 200 status counts as a successful upload.
                return httpClient.PostAsync(url, content).Result.StatusCode == HttpStatusCode.OK;
            }
        }

        public static Dictionary<string, string> RevokeAccess(Dictionary<string, string> dicSettings)
        {
            if (dicSettings == null)
                return null;
            // Loaded before the try, so the credential can still be cleared when the revoke
            // request fails.
            var credential = LoadCredential(dicSettings);
            try
            {
                using (var httpClient = new HttpClient())
                {
                    string url = Setting(dicSettings, GOOGLE_DRIVE_SERVICE_REVOKE_ENDPOINT, "https://oauth2.googleapis.com/revoke");
                    // The reply status is not examined; only a thrown error reaches the catch
                    // below.
                    httpClient.PostAsync(url + "?token=" + Uri.EscapeDataString(credential.AccessToken ?? string.Empty), null).Wait();
                }
            }
            catch (Exception ex)
            {
                LogHandler.LogError(ex);
            }
            // Local credentials are cleared whatever the revoke outcome, and the dictionary
            // ClearCredentials gives back is returned.
            return credential.ClearCredentials();
        }
    }
}
