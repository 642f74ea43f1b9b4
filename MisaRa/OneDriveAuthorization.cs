/*
 * Handles OneDrive sign-in, upload and sign-out for whichever account type the static clientType
 * holds, and each method branches on it. Each call wraps the caller's settings dictionary in a new
 * OneDriveCredentials, and the methods that save or clear credentials return the dictionary it
 * gives back. GetAuthorizationUrl builds the sign-in address and GetAccessToken exchanges a code
 * for tokens. ServiceAuthorizedStatus stores the tokens and points the shared GraphClientManager
 * at the new token to read the user's email. Upload and sign-out also change that shared client.
 */
using System;
using System.Collections.Generic;
using System.IO;
using LanvaNia.OneDrive;

namespace MisaRa
{
    /// <summary>
    /// OneDrive sign-in, upload and revoke for the account type last set, on OneDriveCredentials
    /// for the tokens and GraphClientManager for the calls.
    /// </summary>
    public class OneDriveAuthorization
    {
        /// <summary>
        /// This is shared by all callers, so changing it between calls changes which token set and
        /// addresses are used later.
        /// </summary>
        public static AccountType clientType;

        /// <summary>
        /// Only personal sign-in sends scopes. Business sign-in names a resource instead.
        /// </summary>
        private const string PersonalScopes = "files.readwrite offline_access user.read";

        public static bool IsServiceAuthorized(Dictionary<string, string> dicSettings)
        {
            return new OneDriveCredentials(dicSettings).IsServiceAccessAvailable();
        }

        /// <summary>
        /// The sign-in address beside the token endpoint: v2.0 with the upload scopes for personal
        /// accounts, v1 for the discovery resource for business ones.
        /// </summary>
        public static string GetAuthorizationUrl(Dictionary<string, string> dicSettings)
        {
            var credentials = new OneDriveCredentials(dicSettings);
            string url = (clientType == AccountType.Personal ? Properties.Settings.Default.OneDrivePersonalTokenUrl : Properties.Settings.Default.OneDriveBusinessTokenUrl);
            // Everything after the token address's last slash is replaced with authorize, so an
            // address ending in /token keeps its path and ends in /authorize instead. A null
            // client id is sent as empty because EscapeDataString rejects null.
            url = url.Substring(0, url.LastIndexOf('/') + 1) + "authorize?response_type=code&client_id=" + Uri.EscapeDataString(credentials.ClientId ?? string.Empty)
                + "&redirect_uri=" + Uri.EscapeDataString(OneDriveCredentials._redirectLanreviaWebsite);
            if (clientType == AccountType.Personal)
                return url + "&scope=" + Uri.EscapeDataString(PersonalScopes);
            return url + "&resource=" + Uri.EscapeDataString(OneDriveCredentials._serviceResourceCapability);
        }

        public static Dictionary<string, string> GetAccessToken(string code, Dictionary<string, string> dicSettings)
        {
            var credentials = new OneDriveCredentials(dicSettings);
            return clientType == AccountType.Personal ? credentials.GetAccessTokenForPersonal(code) : credentials.GetAccessTokenForBusiness(code);
        }

        public static Dictionary<string, string> ServiceAuthorizedStatus(string accessToken, DateTime accessTokenExpiryTime, string refreshToken, Dictionary<string, string> dicSettings, out string emailAddress, string resourceId, string endpointUri)
        {
            emailAddress = string.Empty;
            // When the settings are null, the method returns null with an empty email and leaves
            // the Graph client untouched.
            if (dicSettings == null)
                return null;
            var credentials = new OneDriveCredentials(dicSettings);
            if (clientType == AccountType.Personal)
                dicSettings = credentials.SaveOneDrivePersonalCredentails(accessToken, accessTokenExpiryTime, refreshToken);
            else
                dicSettings = credentials.SaveOneDriveBusinessCredentails(accessToken, accessTokenExpiryTime, refreshToken, resourceId, endpointUri);
            // The shared client takes the new token before the email request, and later
            // GraphClientManager calls keep using it. The email is empty whenever that request
            // does not return OK.
            GraphClientManager.InitializeClient(accessToken);
            emailAddress = GraphClientManager.GetUserEmail();
            return dicSettings;
        }

        /// <summary>
        /// Business (work or school) access tokens are JSON web tokens of three dotted parts;
        /// personal account tokens are not.
        /// </summary>
        public static bool MatchAccountType(string accessToken)
        {
            // An empty or whitespace token matches neither account type.
            if (string.IsNullOrWhiteSpace(accessToken))
                return false;
            // The token is judged by counting dot-separated parts. For example, "a.b.c" gives 3
            // parts and matches only Business, while "abc" gives 1 and matches only Personal.
            bool isWebToken = accessToken.Split('.').Length == 3;
            return isWebToken == (clientType == AccountType.Business);
        }

        public static bool AuthorizeAndUpload(string file, Dictionary<string, string> dicSettings)
        {
            // A null settings dictionary or a missing file returns false before the credentials or
            // the Graph client are touched.
            if (dicSettings == null || !File.Exists(file))
                return false;
            var credentials = new OneDriveCredentials(dicSettings);
            if (!credentials.IsServiceAccessAvailable())
                return false;
            if (clientType == AccountType.Personal)
            {
                GraphClientManager.InitializeClient(credentials.PersonalAccessToken);
                // The whole file is read into memory, and only its name is used, so it lands at
                // the drive root.
                return GraphClientManager.UploadFile(Properties.Settings.Default.OneDriveGraphUrl + "v1.0/me/drive", Path.GetFileName(file), File.ReadAllBytes(file));
            }
            GraphClientManager.InitializeClient(credentials.BusinessAccessToken);
            // Business uploads go under the stored business endpoint, not the Graph base address.
            return GraphClientManager.UploadFile(OneDriveCredentials.BusinessServiceEndpointUri + "/drive", Path.GetFileName(file), File.ReadAllBytes(file));
        }

        public static Dictionary<string, string> RevokeServiceAccess(Dictionary<string, string> dicSettings)
        {
            if (dicSettings == null)
                return null;
            var credentials = new OneDriveCredentials(dicSettings);
            // The client is reset for both account types before the matching credentials are
            // cleared.
            GraphClientManager.ResetClient();
            return clientType == AccountType.Personal ? credentials.ClearOneDrivePersonalCredentials() : credentials.ClearOneDriveBusinessCredentials();
        }
    }
}
