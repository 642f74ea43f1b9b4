/*
 * Runs a Box sign-in, upload and revoke cycle over a settings dictionary, reading and storing
 * values through BoxCredentials. The caller sends the user to the URL from
 * GetServiceAuthorizationURL and passes the returned code to ServiceAuthorizedCodes, which gets
 * and stores tokens. After that, AccessServiceAndUpload refreshes the tokens when needed and then
 * uploads. Token exchange, refresh and revoke all go through Post, and RevokeServiceAccess wipes
 * the stored credentials.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using Newtonsoft.Json.Linq;
using RestSharp;
using LanreviaLogHandler;
using RenreLia.Properties;

namespace RenreLia
{
    /// <summary>
    /// Box sign-in (OAuth 2), upload and revoke on the settings dictionary that BoxCredentials reads
    /// and writes. The service addresses come from Properties.Settings.
    /// </summary>
    public class BoxAuthorization
    {
        public static bool IsServiceAuthenticated(Dictionary<string, string> dicSettings)
        {
            // A null dictionary counts as not signed in, so BoxCredentials is never built from
            // null.
            return dicSettings != null && new BoxCredentials(dicSettings).IsCredentialsAvailable();
        }

        public static string GetServiceAuthorizationURL(Dictionary<string, string> dicSettings)
        {
            if (dicSettings == null)
                return string.Empty;
            // A missing client ID becomes an empty value rather than an error, and the ID is
            // escaped, so "a b" is sent as "a%20b".
            return Settings.Default.BoxAuthorizeUrl + "?response_type=code&client_id=" + Uri.EscapeDataString(new BoxCredentials(dicSettings).ClientID ?? string.Empty);
        }

        /// <summary>
        /// Posts a form to a Box endpoint; the reply's JSON, or null when the status is not OK.
        /// </summary>
        private static JObject Post(string url, BoxCredentials credentials, params string[] nameValues)
        {
            var request = new RestRequest(Method.POST);
            request.AddParameter("client_id", credentials.ClientID ?? string.Empty);
            request.AddParameter("client_secret", credentials.ClientSecret ?? string.Empty);
            // nameValues must alternate name and value, and each pass adds one pair after the
            // client ID and secret; for example ("code", "x") adds code=x.
            for (int i = 0; i < nameValues.Length; i += 2)
                request.AddParameter(nameValues[i], nameValues[i + 1]);
            IRestResponse response = new RestClient(url).Execute(request);
            if (response.StatusCode != HttpStatusCode.OK)
                return null;
            // An OK reply with no body gives an empty object, so callers can tell success
            // (non-null) from a failed status (null).
            return string.IsNullOrEmpty(response.Content) ? new JObject() : JObject.Parse(response.Content);
        }

        private static Dictionary<string, string> SaveTokens(BoxCredentials credentials, JObject tokens)
        {
            return credentials.SaveCredentials((string)tokens["access_token"], (string)tokens["refresh_token"], DateTime.Now.ToString());
        }

        /// <summary>
        /// Trades the code for tokens, stores them, and gives the account's login as the email.
        /// </summary>
        public static Dictionary<string, string> ServiceAuthorizedCodes(Dictionary<string, string> dicSettings, out string emailAddress, string code)
        {
            // The email stays empty unless the user lookup succeeds. On a failed exchange or an
            // exception, the settings come back as passed in, or as already saved.
            emailAddress = string.Empty;
            try
            {
                var credentials = new BoxCredentials(dicSettings);
                JObject tokens = Post(Settings.Default.BoxTokenUrl, credentials, "grant_type", "authorization_code", "code", code);
                if (tokens == null)
                    return dicSettings;
                dicSettings = SaveTokens(credentials, tokens);

                // The login is fetched only after the tokens were stored, so a non-OK reply leaves
                // the email empty without undoing the sign-in.
                var request = new RestRequest("/users/me", Method.GET);
                request.AddHeader("Authorization", "Bearer " + credentials.AccessToken);
                IRestResponse response = new RestClient(Settings.Default.BoxApiUrl).Execute(request);
                if (response.StatusCode == HttpStatusCode.OK)
                    emailAddress = (string)JObject.Parse(response.Content)["login"];
            }
            catch (Exception ex)
            {
                LogHandler.LogError(ex);
            }
            return dicSettings;
        }

        /// <summary>
        /// Refreshes the tokens once the access token has expired, then uploads the file under its
        /// name.
        /// </summary>
        public static bool AccessServiceAndUpload(Dictionary<string, string> dicSettings, string filePath)
        {
            if (!IsServiceAuthenticated(dicSettings) || !File.Exists(filePath))
                return false;
            var credentials = new BoxCredentials(dicSettings);
            // Tokens are refreshed only once the access token has expired, and if the refresh
            // request fails nothing is uploaded.
            if (DateTime.Now >= credentials.AccessTokenExpiration)
            {
                JObject tokens = Post(Settings.Default.BoxTokenUrl, credentials, "grant_type", "refresh_token", "refresh_token", credentials.RefreshToken);
                if (tokens == null)
                    return false;
                SaveTokens(credentials, tokens);
            }
            // Only the file name, not its folder, is sent, and the whole file is read into memory
            // first.
            return BoxOperations.AddFile(credentials.AccessToken, Path.GetFileName(filePath), File.ReadAllBytes(filePath));
        }

        public static Dictionary<string, string> RevokeServiceAccess(Dictionary<string, string> dicSettings)
        {
            if (dicSettings == null)
                return null;
            var credentials = new BoxCredentials(dicSettings);
            try
            {
                // The revoke reply is ignored and errors are only logged, so the stored
                // credentials are cleared even when Box could not be reached.
                Post(Settings.Default.BoxRevokeUrl, credentials, "token", credentials.AccessToken ?? string.Empty);
            }
            catch (Exception ex)
            {
                LogHandler.LogError(ex);
            }
            return credentials.ClearCredentials();
        }
    }
}
