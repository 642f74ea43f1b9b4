/*
 * Wraps a caller-supplied settings dictionary of Box client values and cloud tokens, copying
 * entries found under the key constants into read-only properties at construction. SaveCredentials
 * and ClearCredentials write token changes back into that same dictionary instance and return it,
 * so the caller's dictionary and these properties move together. Only keys already present are
 * read or updated; a missing key is never added. Exceptions inside the methods that touch the
 * dictionary are caught and passed to LogHandler rather than thrown.
 */
using System;
using System.Collections.Generic;
using LanreviaLogHandler;

namespace RenreLia
{
    public class BoxCredentials
    {
        public const string BOX_SERVICE_CLIENT_ID = "BoxClientID";
        public const string BOX_SERVICE_CLIENT_SECRET = "BoxClientSecret";
        public const string BOX_SERVICE_TOKEN_TYPE = "BoxTokenType";

        /// <summary>
        /// The Cloud_ keys are the ones SaveCredentials and ClearCredentials rewrite; the client
        /// ID, secret and token type keys are only read.
        /// </summary>
        public const string BOX_SERVICE_ACCESS_TOKEN = "Cloud_BoxAccessToken";
        public const string BOX_SERVICE_REFRESH_TOKEN = "Cloud_BoxRefreshToken";
        public const string BOX_SERVICE_TOKEN_ISSUED = "Cloud_BoxTokenIssued";

        #region Public Properties

        public string ClientID { get; private set; }

        public string ClientSecret { get; private set; }

        public string AccessToken { get; private set; }

        public string RefreshToken { get; private set; }

        /// <summary>
        /// Set to the parsed value stored under BOX_SERVICE_TOKEN_ISSUED, or DateTime.MinValue when
        /// that value cannot be parsed.
        /// </summary>
        public DateTime AccessTokenExpiration { get; private set; }

        public string TokenType { get; private set; }

        #endregion

        #region Private Members

        /// <summary>
        /// Raw string form of the issued value, kept alongside the parsed AccessTokenExpiration.
        /// </summary>
        private string _accessTokenIssued = string.Empty;

        /// <summary>
        /// Held by reference, not copied. Stays null if the constructor got null; later Save or
        /// Clear calls then throw inside their try, log, and return null.
        /// </summary>
        private Dictionary<string, string> _clientDictSettings = null;

        #endregion
        /// <summary>
        /// With a null dictionary nothing is initialised and every property keeps its default: null
        /// strings and DateTime.MinValue.
        /// </summary>
        public BoxCredentials(Dictionary<string, string> dicSettings)
        {
            if (dicSettings != null)
            {
                _clientDictSettings = dicSettings;
                InitCredentials();
            }
        }

        /// <summary>
        /// True only when both tokens are non-empty, so ClearCredentials makes this false when both
        /// token keys exist.
        /// </summary>
        public bool IsCredentialsAvailable()
        {
            return !string.IsNullOrEmpty(this.AccessToken) && !string.IsNullOrEmpty(this.RefreshToken);
        }

        private void InitCredentials()
        {
            try
            {
                if (_clientDictSettings.ContainsKey(BOX_SERVICE_CLIENT_ID))
                {
                    this.ClientID = _clientDictSettings[BOX_SERVICE_CLIENT_ID];
                }
                if (_clientDictSettings.ContainsKey(BOX_SERVICE_CLIENT_SECRET))
                {
                    this.ClientSecret = _clientDictSettings[BOX_SERVICE_CLIENT_SECRET];
                }
                if (_clientDictSettings.ContainsKey(BOX_SERVICE_ACCESS_TOKEN))
                {
                    this.AccessToken = _clientDictSettings[BOX_SERVICE_ACCESS_TOKEN];
                }
                if (_clientDictSettings.ContainsKey(BOX_SERVICE_REFRESH_TOKEN))
                {
                    this.RefreshToken = _clientDictSettings[BOX_SERVICE_REFRESH_TOKEN];
                }
                if (_clientDictSettings.ContainsKey(BOX_SERVICE_TOKEN_ISSUED))
                {
                    _accessTokenIssued = _clientDictSettings[BOX_SERVICE_TOKEN_ISSUED];
                    // An empty issued value skips parsing and leaves AccessTokenExpiration at its
                    // default.
                    if (!string.IsNullOrEmpty(_accessTokenIssued))
                    {
                        InitAccessTokenExpiration(_accessTokenIssued);
                    }
                }

                if (_clientDictSettings.ContainsKey(BOX_SERVICE_TOKEN_TYPE))
                {
                    this.TokenType = _clientDictSettings[BOX_SERVICE_TOKEN_TYPE];
                }
            }
            catch (Exception ex)
            {
                LogHandler.LogError(ex);
            }
        }

        /// <summary>
        /// DateTime.Parse uses the current culture. An unparseable string logs the FormatException
        /// and leaves dtIssued null, so GetValueOrDefault stores DateTime.MinValue.
        /// </summary>
        private void InitAccessTokenExpiration(string tokenIssuedDate)
        {
            try
            {
                DateTime? dtIssued;
                dtIssued = null;

                if (String.IsNullOrEmpty(tokenIssuedDate))
                {           
                    LogHandler.LogError(new Exception("Cannot parse token issued date."));
                }
                else
                {
                    try
                    {
                        dtIssued = DateTime.Parse(tokenIssuedDate);
                    }
                    catch (System.FormatException outEx) { LogHandler.LogError(outEx); }
                    catch (ArgumentNullException outEx) { LogHandler.LogError(outEx); }
                }

                this.AccessTokenExpiration = dtIssued.GetValueOrDefault();
            }
            catch (Exception ex)
            {
                LogHandler.LogError(ex);
            }
        }

        /// <summary>
        /// Nothing is written unless both tokens are non-empty, in which case the dictionary comes
        /// back unchanged. Each property is updated only if its key already exists, so a dictionary
        /// without Cloud_BoxAccessToken keeps the old AccessToken.
        /// </summary>
        public Dictionary<string, string> SaveCredentials(string accessToken, string refreshToken, string issued)
        {
            try
            {
                if (!string.IsNullOrEmpty(accessToken) && !string.IsNullOrEmpty(refreshToken))
                {
                    if (_clientDictSettings.ContainsKey(BOX_SERVICE_ACCESS_TOKEN))
                    {
                        _clientDictSettings[BOX_SERVICE_ACCESS_TOKEN] = accessToken;
                        this.AccessToken = accessToken;
                    }

                    if (_clientDictSettings.ContainsKey(BOX_SERVICE_REFRESH_TOKEN))
                    {
                        _clientDictSettings[BOX_SERVICE_REFRESH_TOKEN] = refreshToken;
                        this.RefreshToken = refreshToken;
                    }
                    if (_clientDictSettings.ContainsKey(BOX_SERVICE_TOKEN_ISSUED))
                    {
                        // The issued argument is overwritten here with the current local time plus
                        // five minutes. It is formatted with the current culture, the same culture
                        // DateTime.Parse reads it back with in InitAccessTokenExpiration.
                        issued = DateTime.Now.AddMinutes(5).ToString();
                        _clientDictSettings[BOX_SERVICE_TOKEN_ISSUED] = issued;

                        _accessTokenIssued = issued;
                        if (!string.IsNullOrEmpty(_accessTokenIssued))
                        {
                            InitAccessTokenExpiration(_accessTokenIssued);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                LogHandler.LogError(ex);
            }
            return _clientDictSettings;
        }

        /// <summary>
        /// Blanks only the token entries that exist and returns the same dictionary. ClientID,
        /// ClientSecret, TokenType and AccessTokenExpiration are left as they were.
        /// </summary>
        public Dictionary<string, string> ClearCredentials()
        {
            try
            {
                if (_clientDictSettings.ContainsKey(BOX_SERVICE_ACCESS_TOKEN))
                {
                    _clientDictSettings[BOX_SERVICE_ACCESS_TOKEN] = string.Empty;
                    this.AccessToken = string.Empty;
                }
                if (_clientDictSettings.ContainsKey(BOX_SERVICE_REFRESH_TOKEN))
                {
                    _clientDictSettings[BOX_SERVICE_REFRESH_TOKEN] = string.Empty;
                    this.RefreshToken = string.Empty;
                }
                if (_clientDictSettings.ContainsKey(BOX_SERVICE_TOKEN_ISSUED))
                {
                    _clientDictSettings[BOX_SERVICE_TOKEN_ISSUED] = string.Empty;
                    _accessTokenIssued = string.Empty;
                }
            }
            catch (Exception ex)
            {
                LogHandler.LogError(ex);
            }
            return _clientDictSettings;
        }
    }
}
