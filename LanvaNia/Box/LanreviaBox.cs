/*
 * Wraps a Box authorization helper around a settings dictionary held in one static field, so every
 * instance and the static members read and replace the same settings. Callers load settings with
 * LoadUpBoxCustomSettings, send the user to the authorization URL, then pass the returned code to
 * BoxAuthenticatedCodes. That method swaps in the dictionary the helper returns and records the
 * account email through CloudManagementUtility. Status checks, uploads and revocation pass that
 * dictionary to the helper, and LoadDownBoxCustomSettings hands it back for saving.
 */
using System;
using System.Collections.Generic;

namespace LanvaNia.Box
{
    public class LanreviaBox
    {
        /// <summary>
        /// Starts null until LoadUpBoxCustomSettings or BoxAuthenticatedCodes assigns it, so calls
        /// made before then pass null to the helper.
        /// </summary>
        static Dictionary<string, string> DictBoxClientSettings = null;
        public LanreviaBox() { }

        public static bool IsBoxServiceAuthenticated()
        {
            return RenreLia.BoxAuthorization.IsServiceAuthenticated(DictBoxClientSettings);
        }

        public string GetBoxServiceAuthorizationURL()
        {
            return RenreLia.BoxAuthorization.GetServiceAuthorizationURL(DictBoxClientSettings);
        }

        public static string GetCurrentUserName()
        {
            return CloudManagementUtility.GetValue(CloudManagementUtility.PropName.BoxEmailAddress);
        }

        public void BoxAuthenticatedCodes(string code)
        {
            if (!string.IsNullOrEmpty(code))
            {
                string emailAddress = string.Empty;

                DictBoxClientSettings = RenreLia.BoxAuthorization.ServiceAuthorizedCodes(DictBoxClientSettings, out emailAddress, code);

                if (!string.IsNullOrEmpty(emailAddress))
                {
                    CloudManagementUtility.SetValue(CloudManagementUtility.PropName.BoxEmailAddress, emailAddress);
                }
            }
        }

        public bool BoxUpload(string filePath)
        {
            bool isUploaded = false;
            // Exceptions from the upload are logged and reported as false rather than thrown.
            try
            {
                if (!string.IsNullOrEmpty(filePath))
                {
                    isUploaded = RenreLia.BoxAuthorization.AccessServiceAndUpload(DictBoxClientSettings, filePath);
                }
            }
            catch (Exception ex)
            {
                LanreviaLogHandler.LogHandler.LogError(ex);
            }

            return isUploaded;
        }

        public static void BoxRevokeAccess()
        {
            RenreLia.BoxAuthorization.RevokeServiceAccess(DictBoxClientSettings);
            CloudManagementUtility.ResetValue(CloudManagementUtility.PropName.BoxEmailAddress, string.Empty);
        }       

        public static void LoadUpBoxCustomSettings(Dictionary<string, string> dicSettings)
        {
            if (dicSettings != null)
            {
                DictBoxClientSettings = dicSettings;
            }
        }

        public static Dictionary<string, string> LoadDownBoxCustomSettings()
        {
            return DictBoxClientSettings;
        }
    }
}
