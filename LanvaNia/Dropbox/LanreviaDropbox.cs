/*
 * Connects the app to Dropbox through a helper that takes a settings dictionary kept in one static
 * field, shared by every instance and the static members. After LoadUpDropboxCustomSettings
 * supplies the settings, callers fetch the authorization URL and report the outcome to
 * ServiceAuthorizationCodes. On success, that method stores the dictionary the helper returns and
 * saves the account email through CloudManagementUtility. Uploads and revocation reuse that
 * dictionary, and LoadDownDropboxCustomSettings returns it for saving.
 */
using System;
using System.Collections.Generic;

namespace LanvaNia.Dropbox
{
    public class LanreviaDropbox
    {
        static Dictionary<string, string> DicSettings = null;

        public LanreviaDropbox() { }

        public static bool IsServiceAuthorized()
        {
            // Without loaded settings the helper is not called and the account counts as
            // unauthorized; the URL method below likewise falls back to an empty string.
            if (DicSettings != null)
            {
                return LanreviaDropboxService.DropboxAuthorization.IsServiceAuthorized(DicSettings);
            }
            else
            {
                return false;
            }
        }

        public string GetServiceAuthorizationUrl()
        {
            if (DicSettings != null)
            {
                return LanreviaDropboxService.DropboxAuthorization.GetAuthorizationUrl(DicSettings);
            }
            else
            {
                return string.Empty;
            }
        }

        public static string GetCurrentUserName()
        {
            return CloudManagementUtility.GetValue(CloudManagementUtility.PropName.DropboxEmailAddress);
        }

        public void ServiceAuthorizationCodes(bool status, string oauthCode)
        {
            // A false status leaves both the settings and the stored email untouched.
            if (status)
            {
                string emailAddress = string.Empty;

                DicSettings = LanreviaDropboxService.DropboxAuthorization.ServiceAuthorizedStatus(oauthCode, status, DicSettings, out emailAddress);

                if (!string.IsNullOrEmpty(emailAddress))
                {
                    CloudManagementUtility.SetValue(CloudManagementUtility.PropName.DropboxEmailAddress, emailAddress);
                }
            }
        }

        public bool DropboxUpload(string file)
        {
            bool isUploaded = false;
            try
            {
                isUploaded = LanreviaDropboxService.DropboxAuthorization.AuthorizeAndUpload(file, DicSettings);
            }
            catch (Exception ex)
            {
                LanreviaLogHandler.LogHandler.LogError(ex);
            }

            return isUploaded;
        }

        public static void DropboxRevokeAccess()
        {
            LanreviaDropboxService.DropboxAuthorization.RevokeServiceAccess(DicSettings);
            CloudManagementUtility.ResetValue(CloudManagementUtility.PropName.DropboxEmailAddress, string.Empty);
        }

        public static void LoadUpDropboxCustomSettings(Dictionary<string, string> dicSettings)
        {
            // There is no null check here, so passing null clears the settings and sends the
            // status and URL calls to their false and empty fallbacks.
            DicSettings = dicSettings;
        }

        public static Dictionary<string, string> LoadDownDropboxCustomSettings()
        {
            return DicSettings;
        }       
    }
}
