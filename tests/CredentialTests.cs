/*
 * Checks the credential classes for Box, Evernote, Google Drive and OneDrive, and the
 * CloudManagementUtility helper. Each class is tested against a plain dictionary the test builds.
 * The rules shown are that a save writes only keys the dictionary already has, and clearing blanks
 * values in place without removing keys. A new instance built on the same dictionary reads back
 * what an earlier one wrote. Only the CloudManagementUtility test goes through the application's
 * persisted settings.
 */
using System;
using System.Collections.Generic;
using BelroDex.Authorization;
using JalteVo.Authorization;
using LanvaNia;
using MisaRa;
using RenreLia;
using Xunit;

namespace Tests
{
    public class BoxCredentialsTests
    {
        [Fact]
        public void SaveWritesOnlyTheTokenKeysTheSettingsHaveAndClearBlanksThem()
        {
            // The refresh-token key is left out, so the save below cannot add it.
            var settings = new Dictionary<string, string> { { BoxCredentials.BOX_SERVICE_CLIENT_ID, "id" }, { BoxCredentials.BOX_SERVICE_ACCESS_TOKEN, "" }, { BoxCredentials.BOX_SERVICE_TOKEN_ISSUED, "" } };
            var credentials = new BoxCredentials(settings);
            Assert.Equal("id", credentials.ClientID);
            // A blank access token means no credentials are available.
            Assert.False(credentials.IsCredentialsAvailable());

            // An empty refresh token makes the save write nothing, yet it still returns the same
            // dictionary.
            Assert.Same(settings, credentials.SaveCredentials("access", "", "ignored"));
            Assert.Equal("", settings[BoxCredentials.BOX_SERVICE_ACCESS_TOKEN]);
            credentials.SaveCredentials("access", "refresh", "ignored");
            Assert.Equal("access", settings[BoxCredentials.BOX_SERVICE_ACCESS_TOKEN]);
            Assert.False(settings.ContainsKey(BoxCredentials.BOX_SERVICE_REFRESH_TOKEN));
            // The expiration comes out about five minutes ahead of now, checked with a one-minute
            // margin either way.
            Assert.InRange(credentials.AccessTokenExpiration, DateTime.Now.AddMinutes(4), DateTime.Now.AddMinutes(6));
            // A new instance must compute the same expiration from the values stored in the
            // dictionary.
            Assert.Equal(credentials.AccessTokenExpiration, new BoxCredentials(settings).AccessTokenExpiration);

            credentials.ClearCredentials();
            // Clearing keeps all three keys and only blanks their values.
            Assert.Equal(3, settings.Count);
            Assert.Equal("", settings[BoxCredentials.BOX_SERVICE_ACCESS_TOKEN]);
            Assert.Equal("", settings[BoxCredentials.BOX_SERVICE_TOKEN_ISSUED]);
        }
    }

    public class EvernoteCredentialTests
    {
        [Fact]
        public void TheAccessReplyIsStoredUnderTheCloudKeysAndClearedInPlace()
        {
            // Only the host key exists before the access reply arrives.
            var settings = new Dictionary<string, string> { { EvernoteCredential.EVERNOTE_SERVICE_HOST_URL, "https://host" } };
            var credential = new EvernoteCredential(settings);
            Assert.False(credential.IsServiceAuthenticationAvailable());
            // Only the token and note store URL are written. The shard is not added, which the
            // count of three (host, token, URL) confirms.
            credential.AddServiceCredentials(new Dictionary<string, string> { { "oauth_token", "t" }, { "edam_noteStoreUrl", "n" }, { "edam_shard", "s1" } });
            Assert.Equal("t", settings[EvernoteCredential.EVERNOTE_SERVICE_ACCESS_TOKEN]);
            Assert.Equal("n", settings[EvernoteCredential.EVERNOTE_SERVICE_NOTEBOOK_URL]);
            Assert.Equal(3, settings.Count);

            // A new instance built on the same dictionary picks up the host and the token written
            // above.
            var reloaded = new EvernoteCredential(settings);
            Assert.Equal("https://host", reloaded.EvernoteHost);
            Assert.True(reloaded.IsServiceAuthenticationAvailable());
            reloaded.ClearCredentials();
            Assert.Equal("", settings[EvernoteCredential.EVERNOTE_SERVICE_ACCESS_TOKEN]);
            Assert.Equal(3, settings.Count);
            Assert.False(reloaded.IsServiceAuthenticationAvailable());
        }
    }

    public class GoogleDriveCredentialTests
    {
        [Fact]
        public void ApplicationCredentialReadsTheSettingsAndJoinsTheScopes()
        {
            var app = new ApplicationCredential(new Dictionary<string, string>
            {
                { ApplicationCredential.GOOGLE_DRIVE_SERVICE_CLIENT_ID, "id" },
                { ApplicationCredential.GOOGLE_DRIVE_SERVICE_REDIRECT_URL, "http://localhost/back" },
                { ApplicationCredential.GOOGLE_DRIVE_SERVICE_APPLICATION_API_SCOPE, "drive|email|drive" }
            });
            Assert.Equal("id", app.ClinetId);
            Assert.Equal(new Uri("http://localhost/back"), app.RedirectUri);
            // The scope setting is split on | and joined with spaces, and duplicates are kept:
            // "drive|email|drive" becomes "drive email drive".
            Assert.Equal("drive email drive", app.DriveApiScope);
            // No token endpoint key is given, so the property stays null.
            Assert.Null(app.ServiceTokenEndPoint);
            // The redirect setting is parsed as a Uri in the constructor, so a malformed value
            // throws there.
            Assert.Throws<UriFormatException>(() => new ApplicationCredential(new Dictionary<string, string> { { ApplicationCredential.GOOGLE_DRIVE_SERVICE_REDIRECT_URL, "not a uri" } }));
        }

        [Fact]
        public void ResponseCredentialSavesRefreshesAndClearsOnlyExistingKeys()
        {
            var settings = new Dictionary<string, string> { { ResponseCredential.GOOGLE_DRIVE_SERVICE_ACCESS_TOKEN, "" }, { ResponseCredential.GOOGLE_DRIVE_SERVICE_ACCESS_TOKEN_ISSUED, "" } };
            var credential = new ResponseCredential(settings);
            credential.SaveCredentials("access", "refresh", "ignored");
            Assert.Equal("access", settings[ResponseCredential.GOOGLE_DRIVE_SERVICE_ACCESS_TOKEN]);
            Assert.False(settings.ContainsKey(ResponseCredential.GOOGLE_DRIVE_SERVICE_REFRESH_TOKEN));
            // Without a stored refresh token, the credential is not available.
            Assert.False(credential.IsServiceAuthorizationCredentialsAvailable());

            // With an empty second argument the refresh writes nothing. With a non-empty one, the
            // new token replaces the old.
            credential.RefreshAccessToken("newer", "");
            Assert.Equal("access", settings[ResponseCredential.GOOGLE_DRIVE_SERVICE_ACCESS_TOKEN]);
            credential.RefreshAccessToken("newer", "now");
            Assert.Equal("newer", settings[ResponseCredential.GOOGLE_DRIVE_SERVICE_ACCESS_TOKEN]);

            var reloaded = new ResponseCredential(settings);
            // LoadCredentials reads the stored values into the properties checked below.
            reloaded.LoadCredentials();
            Assert.Equal("newer", reloaded.AccessToken);
            Assert.InRange(reloaded.AccessTokenExpiration, DateTime.Now.AddMinutes(4), DateTime.Now.AddMinutes(6));
            reloaded.ClearCredentials();
            // Clearing keeps both keys.
            Assert.Equal(2, settings.Count);
            Assert.Equal("", settings[ResponseCredential.GOOGLE_DRIVE_SERVICE_ACCESS_TOKEN]);

            // Both tokens and both grant types are present, so the credential counts as available
            // until it is cleared.
            var stored = new Dictionary<string, string>
            {
                { ResponseCredential.GOOGLE_DRIVE_SERVICE_ACCESS_TOKEN, "access" }, { ResponseCredential.GOOGLE_DRIVE_SERVICE_REFRESH_TOKEN, "refresh" },
                { ResponseCredential.GOOGLE_DRIVE_SERVICE_GRANT_AUTHORIZATION_TYPE, "authorization_code" }, { ResponseCredential.GOOGLE_DRIVE_SERVICE_GRANT_REFRESH_TYPE, "refresh_token" }
            };
            var loaded = new ResponseCredential(stored);
            loaded.LoadCredentials();
            Assert.Equal("authorization_code", loaded.GrantTypeAuthorization);
            Assert.Equal("refresh_token", loaded.GrantTypeResponse);
            Assert.True(loaded.IsServiceAuthorizationCredentialsAvailable());
            loaded.ClearCredentials();
            Assert.False(loaded.IsServiceAuthorizationCredentialsAvailable());
        }
    }

    public class OneDriveCredentialsTests
    {
        [Fact]
        public void SavesAndClearsEachAccountTypeUnderItsOwnKeys()
        {
            var settings = new Dictionary<string, string>
            {
                { OneDriveCredentials.ONEDRIVE_PERSONAL_ACCESS_TOKEN_KEY, "" }, { OneDriveCredentials.ONEDRIVE_PERSONAL_TOKEN_EXPIRY_TIME_KEY, "" },
                { OneDriveCredentials.ONEDRIVE_BUSINESS_ACCESS_TOKEN_KEY, "" }, { OneDriveCredentials.ONEDRIVE_BUSINESS_SERVICE_ENDPOINT_URI_KEY, "" }
            };
            var credentials = new OneDriveCredentials(settings);
            // One expiry value is used for both account types.
            DateTime expiry = DateTime.Now.AddHours(1);
            credentials.SaveOneDrivePersonalCredentails("personal", expiry, "refresh");
            credentials.SaveOneDriveBusinessCredentails("business", expiry, "refresh", "resource", "https://endpoint");
            Assert.Equal("personal", settings[OneDriveCredentials.ONEDRIVE_PERSONAL_ACCESS_TOKEN_KEY]);
            Assert.Equal("business", settings[OneDriveCredentials.ONEDRIVE_BUSINESS_ACCESS_TOKEN_KEY]);
            Assert.Equal("https://endpoint", settings[OneDriveCredentials.ONEDRIVE_BUSINESS_SERVICE_ENDPOINT_URI_KEY]);
            // The refresh-token and resource keys were absent, so neither save added them and the
            // count stays at four.
            Assert.Equal(4, settings.Count);
            // The expiry is compared as strings because it is stored through DateTime.ToString,
            // which drops fractions of a second.
            Assert.Equal(expiry.ToString(), new OneDriveCredentials(settings).PersonalAccessTokenExpiryTime.ToString());

            // An empty access token makes the personal save write nothing.
            credentials.SaveOneDrivePersonalCredentails("", expiry, "other");
            Assert.Equal("personal", settings[OneDriveCredentials.ONEDRIVE_PERSONAL_ACCESS_TOKEN_KEY]);
            // Clearing the personal account leaves the business token untouched.
            credentials.ClearOneDrivePersonalCredentials();
            Assert.Equal("", settings[OneDriveCredentials.ONEDRIVE_PERSONAL_ACCESS_TOKEN_KEY]);
            Assert.Equal("business", settings[OneDriveCredentials.ONEDRIVE_BUSINESS_ACCESS_TOKEN_KEY]);
            credentials.ClearOneDriveBusinessCredentials();
            Assert.Equal("", settings[OneDriveCredentials.ONEDRIVE_BUSINESS_SERVICE_ENDPOINT_URI_KEY]);
            Assert.Equal(4, settings.Count);
        }

        [Fact]
        public void AccessNeedsARefreshTokenAndAStillValidTokenIsUsedAsItIs()
        {
            // The static client type is set to Personal so that the check below reads the personal
            // keys set up here.
            OneDriveAuthorization.clientType = LanvaNia.OneDrive.AccountType.Personal;
            var settings = new Dictionary<string, string>
            {
                { OneDriveCredentials.ONEDRIVE_PERSONAL_ACCESS_TOKEN_KEY, "token" },
                { OneDriveCredentials.ONEDRIVE_PERSONAL_TOKEN_EXPIRY_TIME_KEY, DateTime.Now.AddHours(1).ToString() },
                { OneDriveCredentials.ONEDRIVE_PERSONAL_REFRESH_TOKEN_KEY, "" }
            };
            // A valid access token alone is not enough, because a blank refresh token makes access
            // unavailable.
            Assert.False(new OneDriveCredentials(settings).IsServiceAccessAvailable());
            settings[OneDriveCredentials.ONEDRIVE_PERSONAL_REFRESH_TOKEN_KEY] = "refresh";
            Assert.True(new OneDriveCredentials(settings).IsServiceAccessAvailable());
            // An access token still an hour from expiry is used as it is, not replaced.
            Assert.Equal("token", settings[OneDriveCredentials.ONEDRIVE_PERSONAL_ACCESS_TOKEN_KEY]);
        }
    }

    public class CloudManagementUtilityTests
    {
        [Fact]
        public void AnAccountEmailIsKeptAcrossAReload()
        {
            // Reload rereads the persisted settings and drops unsaved changes, so the value
            // surviving it shows that SetValue saved it.
            CloudManagementUtility.SetValue(CloudManagementUtility.PropName.DropboxEmailAddress, "kept@example.com");
            LanvaNia.Properties.Settings.Default.Reload();
            Assert.Equal("kept@example.com", CloudManagementUtility.GetValue(CloudManagementUtility.PropName.DropboxEmailAddress));
            CloudManagementUtility.ResetValue(CloudManagementUtility.PropName.DropboxEmailAddress, string.Empty);
            LanvaNia.Properties.Settings.Default.Reload();
            Assert.Equal("", CloudManagementUtility.GetValue(CloudManagementUtility.PropName.DropboxEmailAddress));
            // GetFileName returns the last segment of a slash-separated path.
            Assert.Equal("report.pdf", CloudManagementUtility.GetFileName("/scans/report.pdf"));
        }
    }
}
