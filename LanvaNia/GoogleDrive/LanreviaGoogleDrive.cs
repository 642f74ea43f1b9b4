/*
 * Connects the app to Google Drive through a helper that reads and returns a settings dictionary
 * kept in one static field, shared by all instances. The flow is to load settings, open the
 * authorization URL, and pass the resulting token to ServiceAccessTokens. That method stores the
 * helper's returned dictionary and the account email. Each instance also captures the application
 * name at construction and passes it with every upload. Revocation replaces the settings with the
 * helper's result and clears the saved email, and LoadDownGoogleDriveCustomSettings hands the
 * dictionary back for saving.
 */
using System;
using System.IO;
using System.Collections.Generic;

namespace LanvaNia.GoogleDrive
{
    public class LanreviaGoogleDrive
    {
        static Dictionary<string, string> dictGoogleDriveClientSettings = null;
        /// <summary>
        /// Copied from CloudManagementUtility.ApplicationName when the instance is built and passed
        /// to the helper on each upload.
        /// </summary>
        string applicationName;

        public LanreviaGoogleDrive()
        {
            ApplicationName = CloudManagementUtility.ApplicationName;
        }

        private string ApplicationName
        {
            get { return applicationName; }
            set { applicationName = value; }
        }

        public static bool IsServiceAuthorized()
        {
            return BelroDex.GoogleDriveAuthorization.IsServiceAuthorized(dictGoogleDriveClientSettings);
        }

        public string GetServiceAuthorizationUrl()
        {
            return BelroDex.GoogleDriveAuthorization.GetServiceAuthorizationUrl(dictGoogleDriveClientSettings);
        }

        public void ServiceAccessTokens(string token)
        {
            if (!string.IsNullOrEmpty(token))
            {
                string emailAddress = string.Empty;

                dictGoogleDriveClientSettings = BelroDex.GoogleDriveAuthorization.ServiceAuthorizationTokens(dictGoogleDriveClientSettings, out emailAddress, token);

                if (!string.IsNullOrEmpty(emailAddress))
                {
                    CloudManagementUtility.SetValue(CloudManagementUtility.PropName.GoogleEmailAddress, emailAddress);
                }
            }
        }

        public bool GoogleDriveUpload(string filepath)
        {
            bool isUploaded = false;

            try
            {
                // An upload is attempted only when the path names an existing file; a missing file
                // or a null path returns false without calling the helper.
                if (File.Exists(filepath))
                {
                    var filename = CloudManagementUtility.GetFileName(filepath);
                    isUploaded = BelroDex.GoogleDriveAuthorization.AuthorizeAndUpload(dictGoogleDriveClientSettings, filepath, filename , ApplicationName);
                }
            }
            catch (Exception ex)
            {
                LanreviaLogHandler.LogHandler.LogError(ex);
            }

            return isUploaded;
        }

        public static string GetCurrentUserName()
        {
            return CloudManagementUtility.GetValue(CloudManagementUtility.PropName.GoogleEmailAddress);
        }

        public static void GoogleDriveRevokeUserAccess()
        {
            // The settings become whatever dictionary the helper returns, and only then is the
            // stored Google email cleared.
            dictGoogleDriveClientSettings = BelroDex.GoogleDriveAuthorization.RevokeAccess(dictGoogleDriveClientSettings);
            CloudManagementUtility.ResetValue(CloudManagementUtility.PropName.GoogleEmailAddress, string.Empty);
        }

        public static void LoadUpGoogleDriveCustomSettings(Dictionary<string, string> dicSettings)
        {
            if (dicSettings != null)
            {
                dictGoogleDriveClientSettings = dicSettings;
            }
        }

        public static Dictionary<string, string> LoadDownGoogleDriveCustomSettings()
        {
            return dictGoogleDriveClientSettings;
        }
    }
}
