/*
 * Connects the app to OneDrive for either a business or a personal account, with both account
 * kinds sharing one static settings dictionary. Most methods first write the chosen AccountType
 * into the helper's static clientType field, so the helper acts for that kind of account until a
 * later call changes it. The flow is to load settings, get the authorization URL, and exchange the
 * returned code with GetAccessToken. The resulting tokens then go to ServiceAccessTokens, which
 * stores the helper's returned dictionary and files the email under the personal or business
 * property.
 */
using System;
using System.Collections.Generic;

namespace LanvaNia.OneDrive
{
    /// <summary>
    /// Selects which account kind the helper works with and which email property is read, written
    /// or cleared.
    /// </summary>
    public enum AccountType
    {
        Business,
        Personal
    }

    public class LanreviaOneDrive
    {
        static Dictionary<string, string> DicSettings = null;      
        public LanreviaOneDrive() { }        

        public static bool IsServiceAuthorized(AccountType clientType)
        {
            MisaRa.OneDriveAuthorization.clientType = clientType;

            if (DicSettings != null)
            {
                return MisaRa.OneDriveAuthorization.IsServiceAuthorized(DicSettings);
            }
            else
            {
                return false;
            }
        }

        public string GetServiceAuthorizationUrl(AccountType clientType)
        {
            MisaRa.OneDriveAuthorization.clientType = clientType;

            if (DicSettings != null)
            {
                return MisaRa.OneDriveAuthorization.GetAuthorizationUrl(DicSettings);
            }
            else
            {
                return string.Empty;
            }
        }

        public Dictionary<string, string> GetAccessToken(AccountType clientType, string code)
        {
            MisaRa.OneDriveAuthorization.clientType = clientType;

            // Returns an empty dictionary, not null, when no settings are loaded, and in that case
            // the code is never sent to the helper.
            var dict = new Dictionary<string, string>();
            if (DicSettings != null)
            {
                dict = MisaRa.OneDriveAuthorization.GetAccessToken(code, DicSettings);
            }

            return dict;
        }

        public static string GetCurrentUserName(AccountType clientType)
        {
            MisaRa.OneDriveAuthorization.clientType = clientType;

            // Any value other than Personal, which here can only be Business, reads the business
            // email property.
            if (clientType == AccountType.Personal)
            {
                return CloudManagementUtility.GetValue(CloudManagementUtility.PropName.PersonalEmailAddress);
            }
            else
            {
                return CloudManagementUtility.GetValue(CloudManagementUtility.PropName.BusinessEmailAddress);
            }            
        }

        public static bool MatchAccountType(AccountType clientType, string accessToken)
        {
            return MisaRa.OneDriveAuthorization.MatchAccountType(accessToken);
        }

        public void ServiceAccessTokens(AccountType clientType, string accessToken, DateTime accessTokenExpiryTime, string refreshToken, string resourceId = "", string endpointUri = "")
        {
            // A null, empty or whitespace access token returns before clientType is set or the
            // settings change.
            if (string.IsNullOrWhiteSpace(accessToken))
            {
                return;
            }

            string emailAddress = string.Empty;

            MisaRa.OneDriveAuthorization.clientType = clientType;
            DicSettings = MisaRa.OneDriveAuthorization.ServiceAuthorizedStatus(accessToken, accessTokenExpiryTime, refreshToken, DicSettings, out emailAddress, resourceId, endpointUri);

            // When no email comes back, the new settings are still kept but neither email property
            // is written.
            if (string.IsNullOrEmpty(emailAddress))
            {
                return;
            }
            else
            {
                if (clientType == AccountType.Personal)
                {
                    CloudManagementUtility.SetValue(CloudManagementUtility.PropName.PersonalEmailAddress, emailAddress);
                }
                else
                {
                    CloudManagementUtility.SetValue(CloudManagementUtility.PropName.BusinessEmailAddress, emailAddress);
                }
            }
        }

        public bool OneDriveUpload(AccountType clientType, string file)
        {
            // Any exception, including one thrown by the helper, is logged and reported as false.
            try
            {
                MisaRa.OneDriveAuthorization.clientType = clientType;

                return MisaRa.OneDriveAuthorization.AuthorizeAndUpload(file, DicSettings);
            }
            catch (Exception ex)
            {
                LanreviaLogHandler.LogHandler.LogError(ex);
                return false;
            }
        }

        public static void OneDriveRevokeAccess(AccountType clientType)
        {
            MisaRa.OneDriveAuthorization.clientType = clientType;
            // Both account kinds share one settings dictionary, so the whole dictionary goes to
            // the helper; only the email property that gets cleared depends on clientType.
            MisaRa.OneDriveAuthorization.RevokeServiceAccess(DicSettings);

            if (clientType == AccountType.Personal)
            {
                CloudManagementUtility.ResetValue(CloudManagementUtility.PropName.PersonalEmailAddress, string.Empty);
            }
            else
            {
                CloudManagementUtility.ResetValue(CloudManagementUtility.PropName.BusinessEmailAddress, string.Empty);
            }
        }

        public static void LoadUpOneDriveCustomSettings(Dictionary<string, string> dicSettings)
        {
            // There is no null check here, so passing null clears the settings and makes the
            // status, URL and token calls return their empty results.
            DicSettings = dicSettings;
        }

        public static Dictionary<string, string> LoadDownOneDriveCustomSettings()
        {
            return DicSettings;
        }
    }
}
