/*
 * Keeps sign-in credentials for a personal or a business cloud drive account in a settings
 * dictionary that the caller supplies. It exchanges authorization codes and refresh tokens for
 * access tokens by posting forms to a token server. The constructor copies each known key from the
 * dictionary into a field. IsServiceAccessAvailable then uses the account type in
 * OneDriveAuthorization.clientType to decide whether a stored, unexpired access token is enough or
 * a refresh request is needed, and it readies the graph client with the token it chooses. Business
 * sign-in runs discovery first: the code buys a discovery token, the discovery query yields the
 * resource id and endpoint, and the refresh token from that step buys the business token. The Save
 * and Clear methods write into the same dictionary they return, and only overwrite keys that are
 * already present.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using Newtonsoft.Json;
using System.Net;
using OneDriveInternals;

namespace MisaRa
{
    /// <summary>
    /// Wraps one set of credentials around the caller's own settings dictionary. The field holds
    /// the same dictionary object, so every write here is visible to the caller.
    /// </summary>
    public class OneDriveCredentials
    {
        #region Constants

        /// <summary>
        /// Form field names sent to the token server. _paramRefresh_Token serves three roles: the
        /// field name, the grant_type value for refresh requests, and the reply key read for the
        /// new refresh token.
        /// </summary>
        private const string _paramClient_Id = "client_id";
        private const string _paramClient_Secret = "client_secret";
        private const string _paramRedirect_URI = "redirect_uri";
        private const string _paramRefresh_Token = "refresh_token";
        private const string _paramAccess_Token = "access_token";
        private const string _paramCode = "code";
        private const string _paramResource = "resource";
        private const string _paramGrant_Type = "grant_type";
        /// <summary>
        /// grant_type value used when an authorization code is redeemed instead of a refresh token.
        /// </summary>
        private const string _typeAuthCode = "authorization_code";
        /// <summary>
        /// Sent as redirect_uri in every token request, including refreshes. Under OAuth the value
        /// must match the redirect the code was issued for.
        /// </summary>
        internal const string _redirectLanreviaWebsite = "https://www.scanner-vendor.example";
        private const string _serviceResourceGraph = "https://graph.microsoft.com/";
        /// <summary>
        /// Resource requested for the discovery token, so that the token is accepted by the
        /// discovery query.
        /// </summary>
        internal const string _serviceResourceCapability = "https://api.office.com/discovery/";
        /// <summary>
        /// The discovery and token URLs are expression-bodied, so application settings are read
        /// again on each access rather than once.
        /// </summary>
        private static string _serviceUrlForBusiness => Properties.Settings.Default.OneDriveDiscoveryUrl;
        private const string _queryFilter = "?$filter=capability eq 'MyFiles' and serviceApiVersion eq 'v2.0'";
        private const string _querySelect = "&$select=serviceResourceId,capability,serviceApiVersion,serviceEndpointUri";
        /// <summary>
        /// Query used by the discovery request. It keeps only the MyFiles capability at service API
        /// v2.0 and selects four fields, of which only serviceResourceId is read back.
        /// </summary>
        private const string _queryParameters = "?$filter=capability eq 'MyFiles' and serviceApiVersion eq 'v2.0'&$select=serviceResourceId,capability,serviceApiVersion,serviceEndpointUri";
        private static string _serverUrlForPersonal => Properties.Settings.Default.OneDrivePersonalTokenUrl;
        private static string _serverUrlForBusiness => Properties.Settings.Default.OneDriveBusinessTokenUrl;
      
        #endregion

        #region Credential variables

        private string _clientId;
        private string _clientSecret;
        /// <summary>
        /// Expiry times are local clock times compared with DateTime.Now. A missing or unparsable
        /// value stays default(DateTime), which always counts as expired.
        /// </summary>
        private DateTime _personalAccessTokenExpiryTime;
        private string _personalAccessToken;
        private string _personalRefreshToken;
        private DateTime _businessAccessTokenExpiryTime;
        private string _businessAccessToken;
        private string _businessRefreshToken;
        /// <summary>
        /// Static, so one endpoint is shared by every instance; setting or clearing it through any
        /// instance changes it for all of them.
        /// </summary>
        private static string _businessServiceEndpointUri;
        private string _businessServiceResourceId;
        /// <summary>
        /// The caller's dictionary itself, not a copy. Every Save and Clear method writes into it
        /// and returns it.
        /// </summary>
        private Dictionary<string, string> _dicSettings;
        #endregion

        #region OneDrive Service Settings Key

        /// <summary>
        /// Keys of the settings dictionary. Save and Clear only touch keys that already exist, so
        /// the caller must seed each key it wants persisted.
        /// </summary>
        public const string ONEDRIVE_SERVICE_CLIENT_ID_KEY = "OneDriveClientIdKey";
        public const string ONEDRIVE_SERVICE_CLIENT_SECRET_KEY = "OneDriveClientSecretKey";
        public const string ONEDRIVE_PERSONAL_ACCESS_TOKEN_KEY = "Cloud_OneDrivePersonalAccessTokenKey";
        public const string ONEDRIVE_PERSONAL_REFRESH_TOKEN_KEY = "Cloud_OneDrivePersonalRefreshTokenKey";
        public const string ONEDRIVE_PERSONAL_TOKEN_EXPIRY_TIME_KEY = "Cloud_OneDrivePersonalTokenExpiryTime";
        public const string ONEDRIVE_BUSINESS_ACCESS_TOKEN_KEY = "Cloud_OneDriveBusinessAccessTokenKey";
        public const string ONEDRIVE_BUSINESS_REFRESH_TOKEN_KEY = "Cloud_OneDriveBusinessRefreshTokenKey";
        public const string ONEDRIVE_BUSINESS_SERVICE_ENDPOINT_URI_KEY = "Cloud_OneDriveBusinessServiceEndpointUriKey";
        public const string ONEDRIVE_BUSINESS_SERVICE_RESOURCE_ID_KEY = "Cloud_OneDriveBusinessServiceResourceIdKey";
        public const string ONEDRIVE_BUSINESS_TOKEN_EXPIRY_TIME_KEY = "Cloud_OneDriveBusinessTokenExpiryTime";
        #endregion

        #region Public variables

        /// <summary>
        /// Static; holds the first service entry from the most recent successful discovery query.
        /// </summary>
        public static ServiceData DiscoveryData { get; set; }
        #endregion

        #region Constructor

        /// <summary>
        /// The dictionary must not be null. A null one makes the settings read throw on
        /// ContainsKey, which is caught and logged, and leaves every field unset.
        /// </summary>
        public OneDriveCredentials(Dictionary<string, string> dicSettings)
        {
            _dicSettings = dicSettings;
            GetOneDriveSettings();
        }
        #endregion

        #region Service values

        public string ClientId { get => _clientId; set => _clientId = value; }
        public string ClientSecret { get => _clientSecret; set => _clientSecret = value; }
        public DateTime PersonalAccessTokenExpiryTime { get => _personalAccessTokenExpiryTime; set => _personalAccessTokenExpiryTime = value; }
        public string PersonalAccessToken { get => _personalAccessToken; set => _personalAccessToken = value; }
        public string PersonalRefreshToken { get => _personalRefreshToken; set => _personalRefreshToken = value; }
        public DateTime BusinessAccessTokenExpiryTime { get => _businessAccessTokenExpiryTime; set => _businessAccessTokenExpiryTime = value; }
        public string BusinessAccessToken { get => _businessAccessToken; set => _businessAccessToken = value; }
        public string BusinessRefreshToken { get => _businessRefreshToken; set => _businessRefreshToken = value; }
        public static string BusinessServiceEndpointUri { get => _businessServiceEndpointUri; set => _businessServiceEndpointUri = value; }
        public string BusinessServiceResourceId { get => _businessServiceResourceId; set => _businessServiceResourceId = value; }
        #endregion

        #region Get Service settings

        /// <summary>
        /// Copies each present key into its property. Absent keys leave strings null and expiry
        /// times at default(DateTime).
        /// </summary>
        private void GetOneDriveSettings()
        {
            try
            {
                if(_dicSettings.ContainsKey(ONEDRIVE_SERVICE_CLIENT_ID_KEY))
                    ClientId = _dicSettings[ONEDRIVE_SERVICE_CLIENT_ID_KEY];
                if (_dicSettings.ContainsKey(ONEDRIVE_SERVICE_CLIENT_SECRET_KEY))
                    ClientSecret = _dicSettings[ONEDRIVE_SERVICE_CLIENT_SECRET_KEY];
                if (_dicSettings.ContainsKey(ONEDRIVE_PERSONAL_ACCESS_TOKEN_KEY))
                    PersonalAccessToken = _dicSettings[ONEDRIVE_PERSONAL_ACCESS_TOKEN_KEY];
                if (_dicSettings.ContainsKey(ONEDRIVE_PERSONAL_REFRESH_TOKEN_KEY))
                    PersonalRefreshToken = _dicSettings[ONEDRIVE_PERSONAL_REFRESH_TOKEN_KEY];
                if (_dicSettings.ContainsKey(ONEDRIVE_PERSONAL_TOKEN_EXPIRY_TIME_KEY))
                {
                    DateTime dateTime;
                    // A failed TryParse leaves dateTime at default(DateTime), so a bad stored
                    // expiry reads as expired and forces a refresh. Parsing uses the current
                    // culture, as does the ToString used when saving.
                    DateTime.TryParse(_dicSettings[ONEDRIVE_PERSONAL_TOKEN_EXPIRY_TIME_KEY], out dateTime);
                    PersonalAccessTokenExpiryTime = dateTime;
                }

                if (_dicSettings.ContainsKey(ONEDRIVE_BUSINESS_ACCESS_TOKEN_KEY))
                    BusinessAccessToken = _dicSettings[ONEDRIVE_BUSINESS_ACCESS_TOKEN_KEY];
                if (_dicSettings.ContainsKey(ONEDRIVE_BUSINESS_REFRESH_TOKEN_KEY))
                    BusinessRefreshToken = _dicSettings[ONEDRIVE_BUSINESS_REFRESH_TOKEN_KEY];
                if (_dicSettings.ContainsKey(ONEDRIVE_BUSINESS_SERVICE_RESOURCE_ID_KEY))
                    BusinessServiceResourceId = _dicSettings[ONEDRIVE_BUSINESS_SERVICE_RESOURCE_ID_KEY];
                // Assigns the static endpoint, so constructing a second instance replaces the
                // value the first one sees.
                if (_dicSettings.ContainsKey(ONEDRIVE_BUSINESS_SERVICE_ENDPOINT_URI_KEY))
                    BusinessServiceEndpointUri = _dicSettings[ONEDRIVE_BUSINESS_SERVICE_ENDPOINT_URI_KEY];
                if (_dicSettings.ContainsKey(ONEDRIVE_BUSINESS_TOKEN_EXPIRY_TIME_KEY))
                {
                    DateTime dateTime;
                    DateTime.TryParse(_dicSettings[ONEDRIVE_BUSINESS_TOKEN_EXPIRY_TIME_KEY], out dateTime);
                    BusinessAccessTokenExpiryTime = dateTime;
                }
               
            }
            catch(Exception ex)
            {
                // Any exception here is logged and swallowed, so construction always completes,
                // possibly with only some fields set.
                LanreviaLogHandler.LogHandler.LogError(ex);
            }
        }
        #endregion


        #region IsServiceAccessAvailable

        /// <summary>
        /// Returns true when a usable access token exists for the current account type, refreshing
        /// through the token server when it is blank or expired. Example: a token expiring at 10:00
        /// and checked at 09:59 returns true with no request; at 10:00 exactly the strict &lt;
        /// fails and a refresh is tried.
        /// </summary>
        public bool IsServiceAccessAvailable()
        {
            // The account type is read from a static elsewhere, so it must be set before this
            // call. Any value other than Personal takes the business branch.
            if (OneDriveAuthorization.clientType == LanvaNia.OneDrive.AccountType.Personal)
            {
                // With no refresh token nothing can be renewed, so the account counts as
                // unavailable even if an access token is still stored.
                if (string.IsNullOrWhiteSpace(PersonalRefreshToken))
                    return false;

                if (!string.IsNullOrWhiteSpace(PersonalAccessToken))
                {
                    if (DateTime.Now < PersonalAccessTokenExpiryTime)
                    {
                        // The client is built only when it is not ready, so a client that already
                        // exists keeps the token it was built with.
                        if (!GraphClientManager.IsClientReady())
                            GraphClientManager.InitializeClient(PersonalAccessToken);

                        return true;
                    }
                }
                return CheckForNewAccessTokenForPersonal(PersonalRefreshToken);
            }
            else
            {
                // A business refresh also needs the resource id and endpoint found by discovery.
                // If any of the three is blank, the method returns false without a request.
                if (string.IsNullOrWhiteSpace(BusinessRefreshToken) || string.IsNullOrWhiteSpace(BusinessServiceEndpointUri) || string.IsNullOrWhiteSpace(BusinessServiceResourceId))
                    return false;

                if (!string.IsNullOrWhiteSpace(BusinessAccessToken))
                {
                    if (DateTime.Now < BusinessAccessTokenExpiryTime)
                    {
                        if (!GraphClientManager.IsClientReady())
                            GraphClientManager.InitializeClient(BusinessAccessToken);

                        return true;
                    }
                }
                // Reached when the business access token is blank or expired; the refresh result
                // becomes this method's result.
                return CheckForNewAccessTokenForBusiness(BusinessRefreshToken);

            }

        }

        #region CheckForNewAccessTokenForPersonal
        /// <summary>
        /// Trades the stored refresh token for a new access and refresh token pair and saves both.
        /// A refused request returns false. A network error, a missing field in the reply or a
        /// non-numeric expires_in throws, is logged, and returns false.
        /// </summary>
        private bool CheckForNewAccessTokenForPersonal(string refreshToken)
        {
            try
            {
                // Stores the argument first, so the form below and the later save read the same
                // value.
                PersonalRefreshToken = refreshToken;
                Dictionary<string, string> tokens = new Dictionary<string, string>();
                using (var httpClient = new HttpClient())
                {
                    // The personal refresh form has no resource field, unlike the business one.
                    FormUrlEncodedContent formContent = new FormUrlEncodedContent(new[]
                    {
                        new KeyValuePair<string, string>(_paramClient_Id, ClientId),
                        new KeyValuePair<string, string>(_paramRedirect_URI, _redirectLanreviaWebsite),
                        new KeyValuePair<string, string>(_paramClient_Secret, ClientSecret),
                        new KeyValuePair<string, string>(_paramRefresh_Token, PersonalRefreshToken),
                        new KeyValuePair<string, string>(_paramGrant_Type, _paramRefresh_Token)
                    });

                    // .Result blocks the calling thread until the POST finishes. A non-OK status
                    // returns false and leaves the stored tokens as they were.
                    var result = httpClient.PostAsync(_serverUrlForPersonal, formContent).Result;
                    if (result.StatusCode == System.Net.HttpStatusCode.OK)
                    {
                        tokens = JsonConvert.DeserializeObject<Dictionary<string, string>>(result.Content.ReadAsStringAsync().Result);
                        string accessToken = tokens[_paramAccess_Token];
                        string newRefreshToken = tokens[_paramRefresh_Token];
                        DateTime expiryTime;
                        // expires_in counts seconds from now; for example, 3600 received at 09:00
                        // local time gives an expiry of 10:00.
                        expiryTime = DateTime.Now.AddSeconds(Convert.ToInt32(tokens["expires_in"]));
                        // Writes to the dictionary and fields, but each value is written only when
                        // its key exists in the dictionary.
                        SaveOneDrivePersonalCredentails(accessToken, expiryTime, newRefreshToken);
                        // Builds the client from whatever PersonalAccessToken holds once the save
                        // has run.
                        GraphClientManager.InitializeClient(PersonalAccessToken);
                    }
                    else
                        return false;
                  
                }

                return true;
            }
            catch (Exception ex)
            {
                LanreviaLogHandler.LogHandler.LogError(ex);
                return false;
            }
        }
        #endregion

        #region CheckForNewAccessTokenForBusiness

        /// <summary>
        /// Same refresh flow as the personal one, but it posts to the business token URL with the
        /// discovered resource id as the resource field. The resource id and endpoint are saved
        /// back unchanged alongside the new tokens.
        /// </summary>
        private bool CheckForNewAccessTokenForBusiness(string refreshToken)
        {
            try
            {
                BusinessRefreshToken = refreshToken;
                Dictionary<string, string> tokens = new Dictionary<string, string>();
                using (var httpClient = new HttpClient())
                {
                    FormUrlEncodedContent formContent = new FormUrlEncodedContent(new[]
                    {
                        new KeyValuePair<string, string>(_paramClient_Id, ClientId),
                        new KeyValuePair<string, string>(_paramRedirect_URI, _redirectLanreviaWebsite),
                        new KeyValuePair<string, string>(_paramClient_Secret, ClientSecret),
                        new KeyValuePair<string, string>(_paramGrant_Type, _paramRefresh_Token),
                        new KeyValuePair<string, string>(_paramRefresh_Token, BusinessRefreshToken),
                        new KeyValuePair<string, string>(_paramResource, BusinessServiceResourceId)
                    });
                    // Blocks until the reply arrives. A non-OK status returns false without
                    // changing any stored value.
                    var result = httpClient.PostAsync(_serverUrlForBusiness, formContent).Result;
                    if (result.StatusCode == System.Net.HttpStatusCode.OK)
                    {
                        tokens = JsonConvert.DeserializeObject<Dictionary<string, string>>(result.Content.ReadAsStringAsync().Result);
                        string accessToken = tokens[_paramAccess_Token];
                        string newRefreshToken = tokens[_paramRefresh_Token];
                        DateTime expiryTime;
                        // Same expiry rule as the personal refresh: local time now plus expires_in
                        // seconds.
                        expiryTime = DateTime.Now.AddSeconds(Convert.ToInt32(tokens["expires_in"]));
                        SaveOneDriveBusinessCredentails(accessToken, expiryTime, newRefreshToken, BusinessServiceResourceId,BusinessServiceEndpointUri);
                        // Builds the client from the business token as it stands after the save.
                        GraphClientManager.InitializeClient(BusinessAccessToken);
                    }
                    else
                        return false;
                }

                return true;
            }
            catch(Exception ex)
            {
                LanreviaLogHandler.LogHandler.LogError(ex);
                return false;
            }
        }
        #endregion
        #endregion

        #region Get Token

        #region GetAccessTokenForPersonal

        /// <summary>
        /// Redeems an authorization code and returns the raw reply. Nothing is saved here, so the
        /// caller must pass the values on to SaveOneDrivePersonalCredentails. Returns an empty
        /// dictionary on a non-OK status or an exception.
        /// </summary>
        public Dictionary<string,string> GetAccessTokenForPersonal(string code)
        {
            Dictionary<string, string> tokens = new Dictionary<string, string>();

            try
            {
                using (var httpClient = new HttpClient())
                {
                    FormUrlEncodedContent formContent = new FormUrlEncodedContent(new[]
                    {
                        new KeyValuePair<string, string>(_paramClient_Id, ClientId),
                        new KeyValuePair<string, string>(_paramRedirect_URI, _redirectLanreviaWebsite),
                        new KeyValuePair<string, string>(_paramClient_Secret, ClientSecret),
                        new KeyValuePair<string, string>(_paramCode, code),
                        new KeyValuePair<string, string>(_paramGrant_Type, _typeAuthCode)
                    });

                    var result = httpClient.PostAsync(_serverUrlForPersonal, formContent).Result;
                    if (result.StatusCode == HttpStatusCode.OK)
                    {
                        // Deserializing into string values means numeric reply fields such as
                        // expires_in arrive as strings.
                        tokens = JsonConvert.DeserializeObject<Dictionary<string, string>>(result.Content.ReadAsStringAsync().Result);
            
                    }
                }
            }
            catch(Exception ex)
            {
                LanreviaLogHandler.LogHandler.LogError(ex);
            }

            return tokens;
        }
        #endregion

        #region GetAccessTokenForBusiness
        /// <summary>
        /// Runs discovery first, because the business token request needs the resource id that
        /// discovery finds, and redeems the refresh token that the discovery token came with.
        /// Returns an empty dictionary when discovery or the token request does not succeed.
        /// </summary>
        public Dictionary<string, string> GetAccessTokenForBusiness(string code)
        {
            Dictionary<string, string> tokens = new Dictionary<string, string>();
            try
            {
                // Discovery sets BusinessRefreshToken, BusinessServiceResourceId and
                // BusinessServiceEndpointUri, all read by the form below. If it returns false, the
                // token request is skipped and an empty dictionary comes back.
                if (IsDiscoveryServiceAccessible(code))
                {
                    using (var httpClient = new HttpClient())
                    {
                        FormUrlEncodedContent formContent = new FormUrlEncodedContent(new[]
                        {
                        new KeyValuePair<string, string>(_paramClient_Id, ClientId),
                        new KeyValuePair<string, string>(_paramRedirect_URI, _redirectLanreviaWebsite),
                        new KeyValuePair<string, string>(_paramClient_Secret, ClientSecret),
                        new KeyValuePair<string, string>(_paramRefresh_Token, BusinessRefreshToken),
                        new KeyValuePair<string, string>(_paramGrant_Type, _paramRefresh_Token),
                        new KeyValuePair<string,string>(_paramResource,BusinessServiceResourceId)
                    });
                        var result = httpClient.PostAsync(_serverUrlForBusiness, formContent).Result;
                        if (result.StatusCode == HttpStatusCode.OK)
                        {
                            tokens = JsonConvert.DeserializeObject<Dictionary<string, string>>(result.Content.ReadAsStringAsync().Result);
                            // Adds the discovered id and endpoint under the settings key names, so
                            // the caller finds them in the same dictionary as the tokens.
                            tokens.Add(ONEDRIVE_BUSINESS_SERVICE_RESOURCE_ID_KEY, BusinessServiceResourceId);
                            tokens.Add(ONEDRIVE_BUSINESS_SERVICE_ENDPOINT_URI_KEY, BusinessServiceEndpointUri);
                        }
                    }
                }
                return tokens;
            }
            catch(Exception ex)
            {
                LanreviaLogHandler.LogHandler.LogError(ex);
                return tokens;
            }
        }

        #endregion

        #region GetDiscoveryData

        /// <summary>
        /// Uses the code to get a discovery token, queries the discovery service for the file
        /// service, and stores the first entry's resource id and endpoint. Any exception returns
        /// false without logging.
        /// </summary>
        public bool IsDiscoveryServiceAccessible(string code)
        {
            try
            {
                // This is empty when the token request fails; the result then depends on the
                // status of the discovery query below.
                string accessToken = GetDiscoveryAccessToken(code);

                using (HttpClient httpClient = new HttpClient())
                {
                    // The discovery token goes in the Authorization header as a bearer token.
                    httpClient.DefaultRequestHeaders.Add("Authorization", "Bearer "+accessToken);

                    // Discovery URL from settings, followed by the filter and select query string.
                    var requestUri = _serviceUrlForBusiness + _queryParameters;

                    var response = httpClient.GetAsync(requestUri).Result;

                    if (response.StatusCode == System.Net.HttpStatusCode.OK)
                    {
                        var jsonResponse = response.Content.ReadAsStringAsync().Result;
                        var oData = JsonConvert.DeserializeObject<OData>(jsonResponse);

                        // Only the first matching service entry is used.
                        DiscoveryData = oData.Value.FirstOrDefault();
                        // The endpoint is the resource id with the API path appended; for example,
                        // a resource id R gives R/_api/v2.0.
                        BusinessServiceEndpointUri = DiscoveryData.serviceResourceId + "/_api/v2.0";
                        BusinessServiceResourceId = DiscoveryData.serviceResourceId;
                    }
                    else
                        return false;
                }

                // A refused request fails; otherwise success is judged by whether an endpoint is
                // set after the request.
                return !string.IsNullOrWhiteSpace(BusinessServiceEndpointUri);
            }
            catch
            {
                // Exceptions are not logged here, unlike the other network methods.
                return false;
            }

        }
        #endregion

        #region GetDiscoveryServiceAccessData

        /// <summary>
        /// Gets an access token scoped to the discovery service itself, which is needed before the
        /// file service can be looked up. Its refresh token is kept in BusinessRefreshToken for the
        /// business token request, since the code is redeemed only once. Returns an empty string
        /// on a non-OK status or any exception.
        /// </summary>
        public string GetDiscoveryAccessToken(string code)
        {
            // Starts empty, so a non-OK status returns an empty string.
            string accessToken = string.Empty;
            try
            {
                using (var httpClient = new HttpClient())
                {
                    FormUrlEncodedContent formContent = new FormUrlEncodedContent(new[]
                    {
                        new KeyValuePair<string, string>(_paramClient_Id, ClientId),
                        new KeyValuePair<string, string>(_paramRedirect_URI, _redirectLanreviaWebsite),
                        new KeyValuePair<string, string>(_paramClient_Secret, ClientSecret),
                        new KeyValuePair<string, string>(_paramCode, code),
                        new KeyValuePair<string, string>(_paramGrant_Type, _typeAuthCode),
                        new KeyValuePair<string,string>(_paramResource,_serviceResourceCapability)
                    });
                    // Posts to the business token URL, but for the discovery resource rather than
                    // a file service.
                    var result = httpClient.PostAsync(_serverUrlForBusiness, formContent).Result;

                    if (result.StatusCode == HttpStatusCode.OK)
                    {
                        var tokens = JsonConvert.DeserializeObject<Dictionary<string, string>>(result.Content.ReadAsStringAsync().Result);
                        accessToken = tokens[_paramAccess_Token];
                        // Overwrites only the field, not the dictionary; it reaches the dictionary
                        // only through a later business save.
                        BusinessRefreshToken = tokens[_paramRefresh_Token];
                    }

                    return accessToken;
                }
            }
         
            catch(Exception)
            {
                // Any exception, including a reply without access_token or refresh_token, yields
                // an empty string.
                return string.Empty;
            }
        }
        #endregion

        #endregion

        #region Save Credentials

        /// <summary>
        /// Writes new personal tokens to both the dictionary and the fields, then returns the
        /// dictionary. A null or empty access token changes nothing. A key missing from the
        /// dictionary also leaves its field unchanged.
        /// </summary>
        public Dictionary<string,string> SaveOneDrivePersonalCredentails(string accessToken, DateTime accessTokenExpiryTime, string refreshToken)
        {
            try
            {
                if (!string.IsNullOrEmpty(accessToken))
                {
                    if (_dicSettings.ContainsKey(ONEDRIVE_PERSONAL_ACCESS_TOKEN_KEY))
                    {
                        _dicSettings[ONEDRIVE_PERSONAL_ACCESS_TOKEN_KEY] = accessToken;
                        PersonalAccessToken = accessToken;
                    }
                    if(_dicSettings.ContainsKey(ONEDRIVE_PERSONAL_TOKEN_EXPIRY_TIME_KEY))
                    {
                        // Written in the current culture's format, which the constructor parses
                        // back with TryParse.
                        _dicSettings[ONEDRIVE_PERSONAL_TOKEN_EXPIRY_TIME_KEY] = accessTokenExpiryTime.ToString();
                        PersonalAccessTokenExpiryTime = accessTokenExpiryTime;
                    }
                    if(_dicSettings.ContainsKey(ONEDRIVE_PERSONAL_REFRESH_TOKEN_KEY))
                    {
                        _dicSettings[ONEDRIVE_PERSONAL_REFRESH_TOKEN_KEY] = refreshToken;
                        PersonalRefreshToken = refreshToken;
                    }
                }
            }
            catch(Exception ex)
            {
                LanreviaLogHandler.LogHandler.LogError(ex);
            }


            // Returned even after an exception, possibly with only some keys updated.
            return _dicSettings;
        }

        /// <summary>
        /// Business counterpart of the personal save that also stores the resource id and endpoint.
        /// The endpoint goes to the static property, so the change reaches every instance.
        /// </summary>
        public Dictionary<string, string> SaveOneDriveBusinessCredentails(string accessToken, DateTime accessTokenExpiryTime, string refreshToken, string resourceId,string endpointUri)
        {
            try
            {
                if (!string.IsNullOrEmpty(accessToken))
                {
                    if (_dicSettings.ContainsKey(ONEDRIVE_BUSINESS_ACCESS_TOKEN_KEY))
                    {
                        _dicSettings[ONEDRIVE_BUSINESS_ACCESS_TOKEN_KEY] = accessToken;
                        BusinessAccessToken = accessToken;
                    }
                    if (_dicSettings.ContainsKey(ONEDRIVE_BUSINESS_TOKEN_EXPIRY_TIME_KEY))
                    {
                        _dicSettings[ONEDRIVE_BUSINESS_TOKEN_EXPIRY_TIME_KEY] = accessTokenExpiryTime.ToString();
                        BusinessAccessTokenExpiryTime = accessTokenExpiryTime;
                    }
                    if (_dicSettings.ContainsKey(ONEDRIVE_BUSINESS_REFRESH_TOKEN_KEY))
                    {
                        _dicSettings[ONEDRIVE_BUSINESS_REFRESH_TOKEN_KEY] = refreshToken;
                        BusinessRefreshToken = refreshToken;
                    }
                    if (_dicSettings.ContainsKey(ONEDRIVE_BUSINESS_SERVICE_ENDPOINT_URI_KEY))
                    {
                        _dicSettings[ONEDRIVE_BUSINESS_SERVICE_ENDPOINT_URI_KEY] = endpointUri;
                        BusinessServiceEndpointUri = endpointUri;
                    }
                    if (_dicSettings.ContainsKey(ONEDRIVE_BUSINESS_SERVICE_RESOURCE_ID_KEY))
                    {
                        _dicSettings[ONEDRIVE_BUSINESS_SERVICE_RESOURCE_ID_KEY] = resourceId;
                        BusinessServiceResourceId = resourceId;
                    }
                }
            }
            catch(Exception ex)
            {
                LanreviaLogHandler.LogHandler.LogError(ex);
            }

            // Returned even when nothing was written, for example when the access token is empty.
            return _dicSettings;
        }
        #endregion

        #region Clear Credentials

        /// <summary>
        /// Blanks the personal tokens in the dictionary and fields and returns the dictionary. Keys
        /// absent from the dictionary, and their fields, are left alone.
        /// </summary>
        public Dictionary<string, string> ClearOneDrivePersonalCredentials()
        {
            try
            {
                if (_dicSettings.ContainsKey(ONEDRIVE_PERSONAL_ACCESS_TOKEN_KEY))
                {
                    _dicSettings[ONEDRIVE_PERSONAL_ACCESS_TOKEN_KEY] = string.Empty;
                    PersonalAccessToken = string.Empty;
                }
                if (_dicSettings.ContainsKey(ONEDRIVE_PERSONAL_TOKEN_EXPIRY_TIME_KEY))
                {
                    // Setting the expiry to now makes any later check fail DateTime.Now < expiry,
                    // so the token counts as expired.
                    _dicSettings[ONEDRIVE_PERSONAL_TOKEN_EXPIRY_TIME_KEY] = DateTime.Now.ToString();
                    PersonalAccessTokenExpiryTime = DateTime.Now;
                }
                if (_dicSettings.ContainsKey(ONEDRIVE_PERSONAL_REFRESH_TOKEN_KEY))
                {
                    _dicSettings[ONEDRIVE_PERSONAL_REFRESH_TOKEN_KEY] = string.Empty;
                    PersonalRefreshToken = string.Empty;
                }

            }
            catch(Exception ex)
            {
                LanreviaLogHandler.LogHandler.LogError(ex);
            }

            return _dicSettings;
        }

        /// <summary>
        /// Blanks every business value whose key is present, including the discovered resource id
        /// and endpoint. With the refresh token blank, IsServiceAccessAvailable returns false until
        /// sign-in runs discovery again.
        /// </summary>
        public Dictionary<string, string> ClearOneDriveBusinessCredentials()
        {
           try
            {
                if (_dicSettings.ContainsKey(ONEDRIVE_BUSINESS_ACCESS_TOKEN_KEY))
                {
                    _dicSettings[ONEDRIVE_BUSINESS_ACCESS_TOKEN_KEY] = string.Empty;
                    BusinessAccessToken = string.Empty;
                }
                if (_dicSettings.ContainsKey(ONEDRIVE_BUSINESS_TOKEN_EXPIRY_TIME_KEY))
                {
                    _dicSettings[ONEDRIVE_BUSINESS_TOKEN_EXPIRY_TIME_KEY] = DateTime.Now.ToString();
                    BusinessAccessTokenExpiryTime = DateTime.Now;
                }
                if (_dicSettings.ContainsKey(ONEDRIVE_BUSINESS_REFRESH_TOKEN_KEY))
                {
                    _dicSettings[ONEDRIVE_BUSINESS_REFRESH_TOKEN_KEY] = string.Empty;
                    BusinessRefreshToken = string.Empty;
                }
                if (_dicSettings.ContainsKey(ONEDRIVE_BUSINESS_SERVICE_RESOURCE_ID_KEY))
                {
                    _dicSettings[ONEDRIVE_BUSINESS_SERVICE_RESOURCE_ID_KEY] = string.Empty;
                    BusinessServiceResourceId = string.Empty;
                }
                if (_dicSettings.ContainsKey(ONEDRIVE_BUSINESS_SERVICE_ENDPOINT_URI_KEY))
                {
                    _dicSettings[ONEDRIVE_BUSINESS_SERVICE_ENDPOINT_URI_KEY] = string.Empty;
                    // Clears the static endpoint, which every instance shares.
                    BusinessServiceEndpointUri = string.Empty;
                }
            }
            catch(Exception ex)
            {
                LanreviaLogHandler.LogHandler.LogError(ex);
            }

            return _dicSettings;
        }
        #endregion
    }
}
