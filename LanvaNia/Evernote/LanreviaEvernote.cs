/*
 * Links the app to Evernote through a helper that works from a settings dictionary held in one
 * static field, shared by every instance and the static members. Callers load settings with
 * LoadEvernoteCustomSettings, send the user to the authorization URL, then hand the returned OAuth
 * token and verifier to ServiceAccessTokens. That method replaces the settings with the helper's
 * result and stores the account email through CloudManagementUtility. Uploads and revocation pass
 * the same dictionary to the helper, and UnLoadEvernoteCustomSettings returns it so it can be
 * saved.
 */
using System;
using System.Collections.Generic;

namespace LanvaNia.Evernote
{
    public class LanreviaEvernote
    {
        static Dictionary<string, string> DicSettings = null;
        public LanreviaEvernote() { }

        public static bool IsServiceAuthorized()
        {
            return JalteVo.EvernoteAuthorization.IsServiceAuthorized(DicSettings);
        }

        public string GetServiceAuthorizationUrl()
        {
            return JalteVo.EvernoteAuthorization.GetAuthorizationUrl(DicSettings);
        }

        public static string GetCurrentUserName()
        {
            return CloudManagementUtility.GetValue(CloudManagementUtility.PropName.EvernoteEmailAddress);
        }

        public void ServiceAccessTokens(string oauthToken, string oauthVerifier)
        {
            // The OAuth token and the verifier must both be non-empty before the helper is asked
            // to exchange them; otherwise the settings and the email stay as they were.
            if (!string.IsNullOrEmpty(oauthToken))
            {
                if (!string.IsNullOrEmpty(oauthVerifier))
                {
                    string emailAddress = string.Empty;

                    DicSettings = JalteVo.EvernoteAuthorization.ServiceAccessTokens(DicSettings, out emailAddress, oauthToken, oauthVerifier);

                    if (!string.IsNullOrEmpty(emailAddress))
                    {
                        CloudManagementUtility.SetValue(CloudManagementUtility.PropName.EvernoteEmailAddress, emailAddress);
                    }
                }
            }
        }

        public bool EvernoteUpload(string filePath)
        {
            bool isUploaded = false;
            try
            {
                if (!string.IsNullOrEmpty(filePath))
                {
                    // The helper receives the full path along with the file name taken from it.
                    var filename = CloudManagementUtility.GetFileName(filePath);
                    isUploaded = JalteVo.EvernoteAuthorization.AuthorizeAndUpload(DicSettings, filePath, filename);
                }
            }
            catch (Exception ex)
            {
                LanreviaLogHandler.LogHandler.LogError(ex);
            }
            return isUploaded;
        }

        public static void EvernoteRevokeAccess()
        {
            // Failures here are logged and swallowed, and a throw from the helper skips clearing
            // the stored email.
            try
            {
                JalteVo.EvernoteAuthorization.RevokeServiceAccess(DicSettings);
                CloudManagementUtility.ResetValue(CloudManagementUtility.PropName.EvernoteEmailAddress, string.Empty);
            }
            catch (Exception ex)
            {
                LanreviaLogHandler.LogHandler.LogError(ex);
            }
        }

        public static void LoadEvernoteCustomSettings(Dictionary<string, string> dicSettings)
        {
            if (dicSettings != null)
            {
                DicSettings = dicSettings;
            }
        }

        public static Dictionary<string, string> UnLoadEvernoteCustomSettings()
        {
            return DicSettings;
        }
    }
}
