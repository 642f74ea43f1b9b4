/*
 * Keeps the Google Drive access and refresh tokens and the token's expiry in step with a
 * caller-owned settings dictionary. The constructor only stores the dictionary and builds an
 * ApplicationCredential from it, so LoadCredentials must be called to fill the token properties.
 * SaveCredentials, RefreshAccessToken and ClearCredentials write into that same dictionary
 * instance, set the matching property and return the dictionary so the caller can persist it. Each
 * writer updates only keys already present and never adds one. The expiry travels as a DateTime
 * string and is parsed back by ConvertToDateTime into AccessTokenExpiration.
 */
using System;
using System.Collections.Generic;
using LanreviaLogHandler;

namespace BelroDex.Authorization
{
    public class ResponseCredential
    {
        /// <summary>
        /// LoadCredentials reads these two keys into GrantTypeAuthorization and GrantTypeResponse;
        /// no method here writes them back.
        /// </summary>
        public const string GOOGLE_DRIVE_SERVICE_GRANT_AUTHORIZATION_TYPE = "GoogleDriveGrantAuthorizationType";

        public const string GOOGLE_DRIVE_SERVICE_GRANT_REFRESH_TYPE = "GoogleDriveGrantRefreshType";

        public const string GOOGLE_DRIVE_SERVICE_ACCESS_TOKEN = "Cloud_GoogleDriveAccessToken";

        public const string GOOGLE_DRIVE_SERVICE_REFRESH_TOKEN = "Cloud_GoogleDriveRefreshToken";

        /// <summary>
        /// The writers store under this key the time the access token should count as expired, five
        /// minutes after the write.
        /// </summary>
        public const string GOOGLE_DRIVE_SERVICE_ACCESS_TOKEN_ISSUED = "Cloud_GoogleDriveAccessTokenIssued";       

        private string _accessToken;

        private string _refreshToken;

        private string _grantTypeResponse;

        private string _grantTypeAuthorization;

        private DateTime _expiration;

        /// <summary>
        /// String form of the last expiry read or written; empty until one is loaded.
        /// </summary>
        private string _tokenExpiration = string.Empty;

        private ApplicationCredential _appCredential;

        /// <summary>
        /// The caller's dictionary itself, so every write here is visible to the caller; null when
        /// the constructor was given null.
        /// </summary>
        private Dictionary<string, string> _dicSettings;

        /// <summary>
        /// With a null dictionary nothing is built: ApiCredential stays null and later calls meet a
        /// null _dicSettings, which LoadCredentials, SaveCredentials and ClearCredentials catch and
        /// log, while RefreshAccessToken lets the exception reach the caller.
        /// </summary>
        public ResponseCredential(Dictionary<string, string> dicSettings)
        {
            if (dicSettings != null)
            {
                ApiCredential = new ApplicationCredential(dicSettings);
                _dicSettings = dicSettings;
            }
        }

        public ApplicationCredential ApiCredential
        {
            get { return _appCredential; }
            private set { _appCredential = value; }
        }

        public string AccessToken
        {
            get { return _accessToken; }
            private set { _accessToken = value; }
        }

        public string RefreshToken
        {
            get { return _refreshToken; }
            private set { _refreshToken = value; }
        }

        public string GrantTypeResponse
        {
            get { return _grantTypeResponse; }
            private set { _grantTypeResponse = value; }
        }

        public string GrantTypeAuthorization
        {
            get { return _grantTypeAuthorization; }
            private set { _grantTypeAuthorization = value; }
        }

        public DateTime AccessTokenExpiration
        {
            get { return _expiration; }
            private set { _expiration = value; }
        }

        /// <summary>
        /// Checks only that both tokens are non-empty and does not look at AccessTokenExpiration,
        /// so an expired token still counts; tokens blanked by ClearCredentials make it false.
        /// </summary>
        public bool IsServiceAuthorizationCredentialsAvailable()
        {
            if (!string.IsNullOrEmpty(this.AccessToken))
            {
                if (!string.IsNullOrEmpty(this.RefreshToken))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Absent keys leave their property unchanged, null on a fresh instance, and an empty
        /// expiry value skips parsing so the previous AccessTokenExpiration is kept. An exception
        /// is logged and swallowed, so properties read before it stay set.
        /// </summary>
        public void LoadCredentials()
        {
            try
            {
                if (_dicSettings.ContainsKey(GOOGLE_DRIVE_SERVICE_ACCESS_TOKEN))
                {
                    AccessToken = _dicSettings[GOOGLE_DRIVE_SERVICE_ACCESS_TOKEN];
                }

                if (_dicSettings.ContainsKey(GOOGLE_DRIVE_SERVICE_REFRESH_TOKEN))
                {
                    RefreshToken = _dicSettings[GOOGLE_DRIVE_SERVICE_REFRESH_TOKEN];
                }

                if (_dicSettings.ContainsKey(GOOGLE_DRIVE_SERVICE_GRANT_AUTHORIZATION_TYPE))
                {
                    GrantTypeAuthorization = _dicSettings[GOOGLE_DRIVE_SERVICE_GRANT_AUTHORIZATION_TYPE];
                }

                if (_dicSettings.ContainsKey(GOOGLE_DRIVE_SERVICE_GRANT_REFRESH_TYPE))
                {
                    GrantTypeResponse = _dicSettings[GOOGLE_DRIVE_SERVICE_GRANT_REFRESH_TYPE];
                }

                if (_dicSettings.ContainsKey(GOOGLE_DRIVE_SERVICE_ACCESS_TOKEN_ISSUED))
                {
                    _tokenExpiration = _dicSettings[GOOGLE_DRIVE_SERVICE_ACCESS_TOKEN_ISSUED];

                    if (!string.IsNullOrEmpty(_tokenExpiration))
                    {
                        ConvertToDateTime(_tokenExpiration);
                    }
                }

            }
            catch (Exception ex)
            {
                LogHandler.LogError(ex);
            }
        }

        /// <summary>
        /// Nothing changes unless both tokens are non-empty, and each property is set only when its
        /// key exists, so a missing key leaves the old property value too. The expiry comes from
        /// the local clock: saving at 10:00 stores the 10:05 string and sets AccessTokenExpiration
        /// to 10:05.
        /// </summary>
        public Dictionary<string, string> SaveCredentials(string accessToken, string refreshToken, string issued)
        {
            try
            {
                if (!string.IsNullOrEmpty(accessToken))
                {
                    if (!string.IsNullOrEmpty(refreshToken))
                    {

                        if (_dicSettings.ContainsKey(GOOGLE_DRIVE_SERVICE_ACCESS_TOKEN))
                        {
                            _dicSettings[GOOGLE_DRIVE_SERVICE_ACCESS_TOKEN] = accessToken;
                            AccessToken = accessToken;
                        }

                        if (_dicSettings.ContainsKey(GOOGLE_DRIVE_SERVICE_REFRESH_TOKEN))
                        {
                            _dicSettings[GOOGLE_DRIVE_SERVICE_REFRESH_TOKEN] = refreshToken;
                            RefreshToken = refreshToken;
                        }

                        if (_dicSettings.ContainsKey(GOOGLE_DRIVE_SERVICE_ACCESS_TOKEN_ISSUED))
                        {
                            // ToString and the later DateTime.Parse both use the current culture,
                            // so the round trip holds while the culture stays the same between a
                            // write and a load; fractions of a second are dropped.
                            _dicSettings[GOOGLE_DRIVE_SERVICE_ACCESS_TOKEN_ISSUED] = DateTime.Now.AddMinutes(5).ToString();
                            _tokenExpiration = _dicSettings[GOOGLE_DRIVE_SERVICE_ACCESS_TOKEN_ISSUED];

                            if (!string.IsNullOrEmpty(_tokenExpiration))
                            {
                                ConvertToDateTime(_tokenExpiration);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                LogHandler.LogError(ex);
            }

            return _dicSettings;
        }

        /// <summary>
        /// Blanks the stored values, and the properties of each key present, but keeps the keys, so
        /// a later save or refresh still finds them.
        /// </summary>
        public Dictionary<string, string> ClearCredentials()
        {
            try
            {
                if (_dicSettings.ContainsKey(GOOGLE_DRIVE_SERVICE_ACCESS_TOKEN))
                {
                    _dicSettings[GOOGLE_DRIVE_SERVICE_ACCESS_TOKEN] = string.Empty;
                    AccessToken = string.Empty;
                }

                if (_dicSettings.ContainsKey(GOOGLE_DRIVE_SERVICE_REFRESH_TOKEN))
                {
                    _dicSettings[GOOGLE_DRIVE_SERVICE_REFRESH_TOKEN] = string.Empty;
                    RefreshToken = string.Empty;
                }

                if (_dicSettings.ContainsKey(GOOGLE_DRIVE_SERVICE_ACCESS_TOKEN_ISSUED))
                {
                    _dicSettings[GOOGLE_DRIVE_SERVICE_ACCESS_TOKEN_ISSUED] = string.Empty;
                    _tokenExpiration = string.Empty;
                    // default(DateTime) is DateTime.MinValue, the same value a failed parse leaves
                    // in ConvertToDateTime.
                    AccessTokenExpiration = default(DateTime);
                }

            }
            catch (Exception ex)
            {
                LogHandler.LogError(ex);
            }

            return _dicSettings;
        }
        
        /// <summary>
        /// Replaces only the access token and keeps the refresh token. Both arguments must be
        /// non-empty or the call does nothing, and the stored expiry is again five minutes after
        /// the local time of this call.
        /// </summary>
        public Dictionary<string, string> RefreshAccessToken(string accessToken, string issued)
        {
            if (!string.IsNullOrEmpty(accessToken))
            {
                if (!string.IsNullOrEmpty(issued))
                {
                    if (_dicSettings.ContainsKey(GOOGLE_DRIVE_SERVICE_ACCESS_TOKEN))
                    {
                        _dicSettings[GOOGLE_DRIVE_SERVICE_ACCESS_TOKEN] = accessToken;
                        AccessToken = accessToken;
                    }

                    if (_dicSettings.ContainsKey(GOOGLE_DRIVE_SERVICE_ACCESS_TOKEN_ISSUED))
                    {
                        _dicSettings[GOOGLE_DRIVE_SERVICE_ACCESS_TOKEN_ISSUED] = DateTime.Now.AddMinutes(5).ToString();
                        _tokenExpiration = _dicSettings[GOOGLE_DRIVE_SERVICE_ACCESS_TOKEN_ISSUED];

                        if (!string.IsNullOrEmpty(_tokenExpiration))
                        {
                            ConvertToDateTime(_tokenExpiration);
                        }
                    }
                }
            }

            return _dicSettings;
        }

        /// <summary>
        /// On a parse failure it logs and sets _expiration to DateTime.MinValue, because
        /// tempExpiration stays null and GetValueOrDefault yields the default, so an unreadable
        /// stored value reads as an expiry earlier than any real time.
        /// </summary>
        private void ConvertToDateTime(string expiration)
        {
            try
            {
                DateTime? tempExpiration = null;

                if (string.IsNullOrEmpty(expiration))
                {
                    LogHandler.LogError(new Exception("Passed in parameter expiration is null or empty"));
                }
                else
                {
                    try
                    {
                        tempExpiration = DateTime.Parse(expiration);
                    }
                    catch (FormatException fe)
                    {
                        LogHandler.LogError(fe);
                    }
                    catch (ArgumentNullException ane)
                    {
                        LogHandler.LogError(ane);
                    }
                }

                _expiration = tempExpiration.GetValueOrDefault();
            }
            catch (Exception ex)
            {
                LogHandler.LogError(ex);
            }
        }
    }
}
