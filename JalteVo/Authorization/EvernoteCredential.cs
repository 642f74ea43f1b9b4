using System;
using System.Collections.Generic;

using LanreviaLogHandler;

namespace JalteVo.Authorization
{
    /// <summary>
    /// 1) Access token.
    /// 2) Notebook URL.
    /// 3) Logged in user id.
    /// 4) Web access URL prefix.
    /// 
    /// For your application to obtain more information about the user, you would go back to the UserStore 
    /// and call the getUser() method using the authenticationToken. If you will be making calls which modify
    /// the user's account or data, note that authenticationTokens have a limited lifetime. 
    /// For this reason, you should consider evernote-oauth token and authenticationToken as two distinct 
    /// concepts and store the OAuth token so that it can be exchanged for a new authentication token if the 
    /// initial token has expired.
    /// </summary>
    public class EvernoteCredential
    {
        public const string EVERNOTE_SERVICE_CONSUMER_KEY = "EvernoteConsumerKey";
        public const string EVERNOTE_SERVICE_CONSUMER_SECRET = "EvernoteConsumerSecret";
        public const string EVERNOTE_SERVICE_HOST_URL = "EvernoteHostUrl";

        /// <summary>
        /// These Cloud_ keys are the only ones written back to the settings. The three above are
        /// only read.
        /// </summary>
        public const string EVERNOTE_SERVICE_NOTEBOOK_URL = "Cloud_EvernoteNotebookUrl";
        public const string EVERNOTE_SERVICE_ACCESS_TOKEN = "Cloud_EvernoteAccessToken";
        public const string EVERNOTE_SERVICE_AUTHORIZED_USER_ID = "Cloud_EvernoteAuthorizedId";
        public const string EVERNOTE_SERVICE_WEB_API_PREFIX_URL = "Cloud_EvernoteWebApiPrefixUrl";

        /// <summary>
        /// These are the field names in the access response. AddServiceCredentials maps each one to
        /// the Cloud_ settings key above it.
        /// </summary>
        public const string RESPONSE_AccessToken     = "oauth_token";
        public const string RESPONSE_NotebookUrl     = "edam_noteStoreUrl";
        public const string RESPONSE_UserId          = "edam_userId";
        public const string RESPONSE_WebApiPrefixUrl = "edam_webApiUrlPrefix";

        //  Real applications authenticating with Evernote will need to obtain an API key. Visit
        //  http://dev.evernote.com/documentation/cloud/ to request one.
        public string ConsumerKey { get; private set; }

        public string ConsumerSecret { get; private set; }

        public string EvernoteHost { get; private set; }

        public string AccessToken { get; set; }

        public string NotebookUrl { get; set; }

        /// <summary>
        /// This class never reads Shard or Expires from the settings and never writes or clears
        /// them.
        /// </summary>
        public string Shard { get; set; }

        public string UserId { get; set; }

        public string WebApiUrlPrefix { get; set; }

        public DateTime Expires { get; set; }

        Dictionary<string, string> mdicSettings;

        public EvernoteCredential(Dictionary<string, string> dicSettings)
        {
            // The caller's dictionary is kept by reference, not copied, so AddServiceCredentials
            // and ClearCredentials change the caller's settings in place, and the dictionary they
            // return is this same instance.
            this.mdicSettings = dicSettings;

            // dicSettings must not be null, because the fill step calls ContainsKey on it before
            // any other check.
            fillTokensFromConfigSettings();
        }

        public bool IsServiceAuthenticationAvailable()
        {
            // Either value alone counts as signed in, so a stored notebook URL with a blank access
            // token still reports true.
            return !string.IsNullOrEmpty(this.AccessToken)
                || !string.IsNullOrEmpty(this.NotebookUrl);
        }

        private void fillTokensFromConfigSettings()
        {
            // A missing key leaves its property null rather than empty. Callers should test with
            // IsNullOrEmpty.
            if(this.mdicSettings.ContainsKey(EVERNOTE_SERVICE_CONSUMER_KEY))
            {
                this.ConsumerKey = this.mdicSettings[EVERNOTE_SERVICE_CONSUMER_KEY];
            }

            if(this.mdicSettings.ContainsKey(EVERNOTE_SERVICE_CONSUMER_SECRET))
            {
                this.ConsumerSecret = this.mdicSettings[EVERNOTE_SERVICE_CONSUMER_SECRET];
            }

            if (this.mdicSettings.ContainsKey(EVERNOTE_SERVICE_HOST_URL))
            {
                this.EvernoteHost = this.mdicSettings[EVERNOTE_SERVICE_HOST_URL];
            }

            //  If you are authenticating to Evernote Cloud API, use:
            //  https://www.evernote.com
            //
            //  If you are authenticating to the Evernote China Cloud API, use:
            //  https://app.yinxiang.com    

            //  Note, until you have set the access token by authorizing with Evernote,
            //  the following are all set to either an empty string or a null.
            if (this.mdicSettings.ContainsKey(EVERNOTE_SERVICE_ACCESS_TOKEN))
            {
                this.AccessToken = this.mdicSettings[EVERNOTE_SERVICE_ACCESS_TOKEN];
            }

            if (this.mdicSettings.ContainsKey(EVERNOTE_SERVICE_NOTEBOOK_URL))
            {
                this.NotebookUrl = this.mdicSettings[EVERNOTE_SERVICE_NOTEBOOK_URL];
            }

            if (this.mdicSettings.ContainsKey(EVERNOTE_SERVICE_AUTHORIZED_USER_ID))
            {
                this.UserId = this.mdicSettings[EVERNOTE_SERVICE_AUTHORIZED_USER_ID];
            }

            if (this.mdicSettings.ContainsKey(EVERNOTE_SERVICE_WEB_API_PREFIX_URL))
            {
                this.WebApiUrlPrefix = this.mdicSettings[EVERNOTE_SERVICE_WEB_API_PREFIX_URL];
            }
        }

        /// <summary>
        /// Only keys present in the response are copied, so a response carrying just oauth_token
        /// leaves the stored notebook URL, user id and prefix as they were. A null response changes
        /// nothing. The indexer assignment adds a settings key that was missing.
        /// </summary>
        public Dictionary<string, string> AddServiceCredentials(Dictionary<string, string> dicAccessResponse)
        {
            try
            {
                if (dicAccessResponse != null)
                {
                    if (dicAccessResponse.ContainsKey(RESPONSE_AccessToken))
                    {
                        this.mdicSettings[EVERNOTE_SERVICE_ACCESS_TOKEN] = dicAccessResponse[RESPONSE_AccessToken];
                        this.AccessToken = dicAccessResponse[RESPONSE_AccessToken];
                    }

                    if (dicAccessResponse.ContainsKey(RESPONSE_NotebookUrl))
                    {
                        this.mdicSettings[EVERNOTE_SERVICE_NOTEBOOK_URL] = dicAccessResponse[RESPONSE_NotebookUrl];
                        this.NotebookUrl = dicAccessResponse[RESPONSE_NotebookUrl];
                    }

                    if (dicAccessResponse.ContainsKey(RESPONSE_UserId))
                    {
                        this.mdicSettings[EVERNOTE_SERVICE_AUTHORIZED_USER_ID] = dicAccessResponse[RESPONSE_UserId];
                        this.UserId = dicAccessResponse[RESPONSE_UserId];
                    }

                    if (dicAccessResponse.ContainsKey(RESPONSE_WebApiPrefixUrl))
                    {
                        this.mdicSettings[EVERNOTE_SERVICE_WEB_API_PREFIX_URL] = dicAccessResponse[RESPONSE_WebApiPrefixUrl];
                        this.WebApiUrlPrefix = dicAccessResponse[RESPONSE_WebApiPrefixUrl];
                    }
                }
            }
            catch (Exception ex)
            {
                // Failures are logged and swallowed, and the settings are still returned, possibly
                // with only some fields updated.
                LogHandler.LogError(ex);
            }

            return this.mdicSettings;
        }

        /// <summary>
        /// Only keys already in the settings are blanked. They are set to an empty string rather
        /// than removed, so the key set stays the same, and a property with no matching key keeps
        /// its value.
        /// </summary>
        public Dictionary<string, string> ClearCredentials()
        {
            try
            {
                if (this.mdicSettings.ContainsKey(EVERNOTE_SERVICE_ACCESS_TOKEN))
                {
                    this.AccessToken = string.Empty;
                    this.mdicSettings[EVERNOTE_SERVICE_ACCESS_TOKEN] = string.Empty;
                }

                if (this.mdicSettings.ContainsKey(EVERNOTE_SERVICE_NOTEBOOK_URL))
                {
                    this.NotebookUrl = string.Empty;
                    this.mdicSettings[EVERNOTE_SERVICE_NOTEBOOK_URL] = string.Empty;
                }

                if (this.mdicSettings.ContainsKey(EVERNOTE_SERVICE_AUTHORIZED_USER_ID))
                {
                    this.UserId = string.Empty;
                    this.mdicSettings[EVERNOTE_SERVICE_AUTHORIZED_USER_ID] = string.Empty;
                }

                if (this.mdicSettings.ContainsKey(EVERNOTE_SERVICE_WEB_API_PREFIX_URL))
                {
                    this.WebApiUrlPrefix = string.Empty;
                    this.mdicSettings[EVERNOTE_SERVICE_WEB_API_PREFIX_URL] = string.Empty;
                }
            }
            catch (Exception logEx)
            {
                LogHandler.LogError(logEx);
            }

            return this.mdicSettings;
        }
    }
}
