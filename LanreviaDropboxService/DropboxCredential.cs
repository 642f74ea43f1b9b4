/*
 * Wraps a shared settings dictionary for the Dropbox code. The constructor copies the app values,
 * endpoints and stored token into properties once. SaveCredentials and ClearCredentials write the
 * token key back into the same dictionary and keep AccessToken in step.
 */
using System.Collections.Generic;

namespace LanreviaDropboxService
{
    /// <summary>
    /// The Dropbox app and token values of a shared settings dictionary. The service addresses are
    /// read from it too, Dropbox's own addresses standing for a missing key. Only the Cloud_ key is
    /// ever written, and only when the dictionary already has it.
    /// </summary>
    public class DropboxCredential
    {
        /// <summary>
        /// Settings keys for the app registration and service addresses; none of these is written
        /// by this class.
        /// </summary>
        public const string DROPBOX_SERVICE_APP_KEY = "DropboxAppKey";
        public const string DROPBOX_SERVICE_APP_SECRET = "DropboxAppSecret";
        public const string DROPBOX_SERVICE_REDIRECT_URL = "DropboxRedirectUrl";
        public const string DROPBOX_SERVICE_AUTHORIZATION_ENDPOINT = "DropboxAuthorizationEndpoint";
        public const string DROPBOX_SERVICE_TOKEN_ENDPOINT = "DropboxTokenEndpoint";
        public const string DROPBOX_SERVICE_API_ENDPOINT = "DropboxApiEndpoint";
        public const string DROPBOX_SERVICE_CONTENT_ENDPOINT = "DropboxContentEndpoint";

        public const string DROPBOX_SERVICE_ACCESS_TOKEN = "Cloud_DropboxAccessToken";

        private readonly Dictionary<string, string> _dicSettings;

        public DropboxCredential(Dictionary<string, string> dicSettings)
        {
            // The dictionary is held, not copied, so token writes land in the caller's settings.
            _dicSettings = dicSettings;
            AppKey = Read(DROPBOX_SERVICE_APP_KEY, null);
            AppSecret = Read(DROPBOX_SERVICE_APP_SECRET, null);
            RedirectUrl = Read(DROPBOX_SERVICE_REDIRECT_URL, null);
            AuthorizationEndpoint = Read(DROPBOX_SERVICE_AUTHORIZATION_ENDPOINT, "https://www.dropbox.com/oauth2/authorize");
            TokenEndpoint = Read(DROPBOX_SERVICE_TOKEN_ENDPOINT, "https://api.dropboxapi.com/oauth2/token");
            ApiEndpoint = Read(DROPBOX_SERVICE_API_ENDPOINT, "https://api.dropboxapi.com/2");
            ContentEndpoint = Read(DROPBOX_SERVICE_CONTENT_ENDPOINT, "https://content.dropboxapi.com/2");
            // Values are read once here; later changes made to the dictionary elsewhere are not
            // seen by this instance.
            AccessToken = Read(DROPBOX_SERVICE_ACCESS_TOKEN, null);
        }

        public string AppKey { get; private set; }
        public string AppSecret { get; private set; }
        public string RedirectUrl { get; private set; }
        public string AuthorizationEndpoint { get; private set; }
        public string TokenEndpoint { get; private set; }
        public string ApiEndpoint { get; private set; }
        public string ContentEndpoint { get; private set; }
        public string AccessToken { get; private set; }

        private string Read(string key, string defaultValue)
        {
            // Null-safe, so a credential over null settings has null app values, the default
            // endpoints and no token.
            return _dicSettings != null && _dicSettings.ContainsKey(key) ? _dicSettings[key] : defaultValue;
        }

        public bool IsCredentialsAvailable()
        {
            // Only the token decides this; the app key and secret are not checked, and an empty
            // token counts as absent.
            return !string.IsNullOrEmpty(AccessToken);
        }

        public Dictionary<string, string> SaveCredentials(string accessToken)
        {
            // A missing key is never created, so settings without Cloud_DropboxAccessToken never
            // store a token, and the property stays unchanged as well.
            if (!string.IsNullOrEmpty(accessToken) && _dicSettings.ContainsKey(DROPBOX_SERVICE_ACCESS_TOKEN))
            {
                _dicSettings[DROPBOX_SERVICE_ACCESS_TOKEN] = accessToken;
                AccessToken = accessToken;
            }
            return _dicSettings;
        }

        public Dictionary<string, string> ClearCredentials()
        {
            // Sets the value to empty rather than removing the key, so a later SaveCredentials can
            // still write it.
            if (_dicSettings.ContainsKey(DROPBOX_SERVICE_ACCESS_TOKEN))
            {
                _dicSettings[DROPBOX_SERVICE_ACCESS_TOKEN] = string.Empty;
                AccessToken = string.Empty;
            }
            return _dicSettings;
        }
    }
}
