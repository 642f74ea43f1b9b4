/*
 * Turns a string settings dictionary into the Google Drive application settings used for
 * authorization. The constructor reads each known key and stores it behind a property with a
 * private setter, so values are fixed once construction ends, and an absent key leaves its
 * property null. The redirect URL is parsed into a Uri, and the scope list, stored with '|'
 * between entries, is rejoined with spaces. ResponseCredential builds one of these from the same
 * dictionary it later updates.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace BelroDex.Authorization
{
    public class ApplicationCredential
    {
        /// <summary>
        /// Key names looked up in the settings dictionary; lookups are case-sensitive unless the
        /// caller built the dictionary with another comparer.
        /// </summary>
        public const string GOOGLE_DRIVE_SERVICE_CLIENT_ID = "GoogleDriveClientId";

        public const string GOOGLE_DRIVE_SERVICE_CLIENT_SECRET = "GoogleDriveClientSecret";

        public const string GOOGLE_DRIVE_SERVICE_REDIRECT_URL = "GoogleDriveRedirectUrl";

        public const string GOOGLE_DRIVE_SERVICE_RESPONSE_TYPE = "GoogleDriveResponseType";

        public const string GOOGLE_DRIVE_SERVICE_AUTHORIZATION_ENDPOINT = "GoogleDriveAuthorizationEndpoint";

        public const string GOOGLE_DRIVE_SERVICE_TOKEN_ENDPOINT = "GoogleDriveTokenEndpoint";

        public const string GOOGLE_DRIVE_SERVICE_APPLICATION_API_SCOPE = "GoogleDriveApiScopes";

        #region Private Members

        private string _serviceAuthEndPoint;

        private string _serviceTokenEndPoint; 

        private string _clientId;

        private string _clientSecret;

        private Uri _redirectUri;

        private string _responseType;

        private string _driveApiScope; 

        /// <summary>
        /// Scope entries in the order they appear in the setting; stays null when the scope key is
        /// absent.
        /// </summary>
        private List<string> _driveApiScopeCollection; 
        #endregion

        /// <summary>
        /// The dictionary must not be null, since the first ContainsKey call would throw, and extra
        /// keys are ignored. A redirect value that is not an absolute URI makes new Uri throw, and
        /// that exception leaves the constructor.
        /// </summary>
        public ApplicationCredential(Dictionary<string, string> dicGdApiSettings)
        {
            if (dicGdApiSettings.ContainsKey(GOOGLE_DRIVE_SERVICE_AUTHORIZATION_ENDPOINT))
            {
                ServiceAuthEndPoint = dicGdApiSettings[GOOGLE_DRIVE_SERVICE_AUTHORIZATION_ENDPOINT];
            }

            if (dicGdApiSettings.ContainsKey(GOOGLE_DRIVE_SERVICE_TOKEN_ENDPOINT))
            {
                ServiceTokenEndPoint = dicGdApiSettings[GOOGLE_DRIVE_SERVICE_TOKEN_ENDPOINT];
            }

            if (dicGdApiSettings.ContainsKey(GOOGLE_DRIVE_SERVICE_CLIENT_ID))
            {
                ClinetId = dicGdApiSettings[GOOGLE_DRIVE_SERVICE_CLIENT_ID];
            }

            if (dicGdApiSettings.ContainsKey(GOOGLE_DRIVE_SERVICE_CLIENT_SECRET))
            {
                ClientSecret = dicGdApiSettings[GOOGLE_DRIVE_SERVICE_CLIENT_SECRET];
            }

            if (dicGdApiSettings.ContainsKey(GOOGLE_DRIVE_SERVICE_REDIRECT_URL))
            {
                RedirectUri = new Uri(dicGdApiSettings[GOOGLE_DRIVE_SERVICE_REDIRECT_URL]);
            }

            if (dicGdApiSettings.ContainsKey(GOOGLE_DRIVE_SERVICE_RESPONSE_TYPE))
            {
                ResponseType = dicGdApiSettings[GOOGLE_DRIVE_SERVICE_RESPONSE_TYPE];
            }

            if (dicGdApiSettings.ContainsKey(GOOGLE_DRIVE_SERVICE_APPLICATION_API_SCOPE))
            {
                // Split keeps empty entries, so "a||b" gives three entries and joins to "a  b"
                // with two spaces; an empty setting gives one empty entry, so DriveApiScope
                // becomes an empty string rather than null.
                var apiScopes = dicGdApiSettings[GOOGLE_DRIVE_SERVICE_APPLICATION_API_SCOPE].Split('|');

                _driveApiScopeCollection = new List<string>();

                foreach (var apiScope in apiScopes)
                {                    
                    _driveApiScopeCollection.Add(apiScope);
                }

                if (_driveApiScopeCollection != null)
                {
                    if (_driveApiScopeCollection.Any())
                    {
                        // Example: "drive.file|drive.appdata" becomes "drive.file drive.appdata",
                        // the space-separated form OAuth uses for scope lists.
                        DriveApiScope = string.Join(" ", _driveApiScopeCollection);
                    }
                }                
            }
        }

        public string ServiceAuthEndPoint
        {
           get { return _serviceAuthEndPoint; }
           private set { _serviceAuthEndPoint = value; }
        }
    
        public string ServiceTokenEndPoint
        {
            get { return _serviceTokenEndPoint; }
            private set { _serviceTokenEndPoint = value; }
        }

        public string ClinetId
        {
            get { return _clientId; }
            private set { _clientId = value; }
        }

        public string ClientSecret
        {
            get { return _clientSecret; }
            private set { _clientSecret = value; }
        }

        public Uri RedirectUri
        {
            get { return _redirectUri; }
            private set { _redirectUri = value; }
        }

        public string ResponseType
        {
            get { return _responseType; }
            private set { _responseType = value; }
        }

        public string DriveApiScope
        {
            get { return _driveApiScope; }
            private set { _driveApiScope = value; }
        }

    }
}
