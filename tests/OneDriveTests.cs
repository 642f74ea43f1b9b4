/*
 * Covers the OneDrive wrapper for both personal and business accounts, each with its own token,
 * refresh and expiry keys in one shared dictionary. The constructor points the token, discovery
 * and Graph URLs held in the MisaRa application settings at the CloudFixture. SignIn loads empty
 * slots and requests the authorization URL for the account type. It then exchanges the consent
 * code with GetAccessToken and stores the reply through ServiceAccessTokens; a business reply also
 * carries a resource id and an API endpoint. Theories run each scenario once per account type.
 */
using System;
using System.Collections.Generic;
using System.IO;
using LanvaNia.OneDrive;
using MisaRa;
using Xunit;

namespace Tests
{
    public class OneDriveTests : IClassFixture<CloudFixture>
    {
        private readonly CloudFixture _cloud;

        public OneDriveTests(CloudFixture cloud)
        {
            _cloud = cloud;
            // xUnit builds a new class instance for each test, so these overrides are reapplied
            // every time. Settings.Default is process-wide, so they also reach any other code that
            // reads it.
            var s = MisaRa.Properties.Settings.Default;
            s["OneDrivePersonalTokenUrl"] = cloud.Url("onedrive/common/oauth2/v2.0/token");
            s["OneDriveBusinessTokenUrl"] = cloud.Url("onedrive/common/oauth2/token");
            s["OneDriveDiscoveryUrl"] = cloud.Url("onedrive/discovery/v2.0/me/services");
            s["OneDriveGraphUrl"] = cloud.Url("onedrive/graph/");
        }

        private static Dictionary<string, string> NewSettings()
        {
            // Holds the client id and secret plus eight empty slots, personal and business, that
            // sign-in fills.
            var settings = new Dictionary<string, string> { { OneDriveCredentials.ONEDRIVE_SERVICE_CLIENT_ID_KEY, "onedrive-client" }, { OneDriveCredentials.ONEDRIVE_SERVICE_CLIENT_SECRET_KEY, "onedrive-secret" } };
            foreach (string key in new[] { OneDriveCredentials.ONEDRIVE_PERSONAL_ACCESS_TOKEN_KEY, OneDriveCredentials.ONEDRIVE_PERSONAL_REFRESH_TOKEN_KEY, OneDriveCredentials.ONEDRIVE_PERSONAL_TOKEN_EXPIRY_TIME_KEY,
                OneDriveCredentials.ONEDRIVE_BUSINESS_ACCESS_TOKEN_KEY, OneDriveCredentials.ONEDRIVE_BUSINESS_REFRESH_TOKEN_KEY, OneDriveCredentials.ONEDRIVE_BUSINESS_TOKEN_EXPIRY_TIME_KEY,
                OneDriveCredentials.ONEDRIVE_BUSINESS_SERVICE_ENDPOINT_URI_KEY, OneDriveCredentials.ONEDRIVE_BUSINESS_SERVICE_RESOURCE_ID_KEY })
                settings.Add(key, "");
            return settings;
        }

        /// <summary>
        /// Picks the access-token key of the given account type, so assertions can be shared
        /// between the two theory cases.
        /// </summary>
        private static string AccessKey(AccountType type) => type == AccountType.Personal ? OneDriveCredentials.ONEDRIVE_PERSONAL_ACCESS_TOKEN_KEY : OneDriveCredentials.ONEDRIVE_BUSINESS_ACCESS_TOKEN_KEY;

        private Dictionary<string, string> SignIn(AccountType type, DateTime? expiry = null)
        {
            var settings = NewSettings();
            LanreviaOneDrive.LoadUpOneDriveCustomSettings(settings);
            var onedrive = new LanreviaOneDrive();
            string url = onedrive.GetServiceAuthorizationUrl(type);
            // Personal accounts use the v2.0 authorize path and business accounts the other one.
            // Both URLs start with response_type=code and the client id.
            Assert.StartsWith(type == AccountType.Personal ? _cloud.Url("onedrive/common/oauth2/v2.0/authorize?response_type=code&client_id=onedrive-client") : _cloud.Url("onedrive/common/oauth2/authorize?response_type=code&client_id=onedrive-client"), url);
            Dictionary<string, string> reply = onedrive.GetAccessToken(type, _cloud.Consent(url)["code"]);
            if (type == AccountType.Business)
            {
                Assert.Equal(_cloud.Url("onedrive/business"), reply[OneDriveCredentials.ONEDRIVE_BUSINESS_SERVICE_RESOURCE_ID_KEY]);
                Assert.Equal(_cloud.Url("onedrive/business/_api/v2.0"), reply[OneDriveCredentials.ONEDRIVE_BUSINESS_SERVICE_ENDPOINT_URI_KEY]);
            }
            string resource, endpoint;
            // A personal reply lacks the business keys. TryGetValue then leaves the strings null,
            // and they are passed on as "".
            reply.TryGetValue(OneDriveCredentials.ONEDRIVE_BUSINESS_SERVICE_RESOURCE_ID_KEY, out resource);
            reply.TryGetValue(OneDriveCredentials.ONEDRIVE_BUSINESS_SERVICE_ENDPOINT_URI_KEY, out endpoint);
            // Unless a test supplies its own expiry, it is now plus the reply's expires_in
            // seconds, so a reply of 3600 expires an hour from now.
            onedrive.ServiceAccessTokens(type, reply["access_token"], expiry ?? DateTime.Now.AddSeconds(int.Parse(reply["expires_in"])), reply["refresh_token"], resource ?? "", endpoint ?? "");
            Assert.Same(settings, LanreviaOneDrive.LoadDownOneDriveCustomSettings());
            return settings;
        }

        [Fact]
        public void NothingIsAuthorizedBeforeSettingsAreLoaded()
        {
            // With no settings loaded, each call falls back to false, "" or an empty dictionary.
            LanreviaOneDrive.LoadUpOneDriveCustomSettings(null);
            Assert.False(LanreviaOneDrive.IsServiceAuthorized(AccountType.Personal));
            Assert.Equal("", new LanreviaOneDrive().GetServiceAuthorizationUrl(AccountType.Business));
            Assert.Empty(new LanreviaOneDrive().GetAccessToken(AccountType.Personal, "code"));
        }

        [Theory]
        [InlineData(AccountType.Personal)]
        [InlineData(AccountType.Business)]
        public void SignInStoresTheTokensAndTheAccountEmail(AccountType type)
        {
            var settings = SignIn(type);
            string token = settings[AccessKey(type)];
            Assert.NotEqual("", token);
            Assert.Equal(CloudFixture.Email, LanreviaOneDrive.GetCurrentUserName(type));
            Assert.True(LanreviaOneDrive.IsServiceAuthorized(type));
            Assert.True(LanreviaOneDrive.MatchAccountType(type, token));
            // A token issued for this type matches it, while the sample string chosen for each
            // type does not.
            Assert.False(LanreviaOneDrive.MatchAccountType(type, type == AccountType.Personal ? "eyJ0eXAiOiJKV1QifQ.payload.signature" : "at-opaque"));

            // A blank access token is not stored, so the earlier token survives.
            new LanreviaOneDrive().ServiceAccessTokens(type, " ", DateTime.Now, "refresh");
            Assert.Equal(token, settings[AccessKey(type)]);
        }

        [Theory]
        [InlineData(AccountType.Personal)]
        [InlineData(AccountType.Business)]
        public void AnExpiredTokenIsRefreshed(AccountType type)
        {
            // Signing in with an expiry a minute in the past makes IsServiceAuthorized refresh at
            // once, which replaces the stored access token.
            var settings = SignIn(type, DateTime.Now.AddMinutes(-1));
            string token = settings[AccessKey(type)];
            Assert.True(LanreviaOneDrive.IsServiceAuthorized(type));
            Assert.NotEqual(token, settings[AccessKey(type)]);

            // A refresh token the service refuses leaves no usable access.
            bool personal = type == AccountType.Personal;
            settings[personal ? OneDriveCredentials.ONEDRIVE_PERSONAL_REFRESH_TOKEN_KEY : OneDriveCredentials.ONEDRIVE_BUSINESS_REFRESH_TOKEN_KEY] = "rt-refused";
            settings[personal ? OneDriveCredentials.ONEDRIVE_PERSONAL_TOKEN_EXPIRY_TIME_KEY : OneDriveCredentials.ONEDRIVE_BUSINESS_TOKEN_EXPIRY_TIME_KEY] = DateTime.Now.AddMinutes(-1).ToString();
            // With an expired token and a refresh token the fixture refuses, the check returns
            // false.
            Assert.False(LanreviaOneDrive.IsServiceAuthorized(type));
        }

        [Theory]
        [InlineData(AccountType.Personal)]
        [InlineData(AccountType.Business)]
        public void UploadPutsTheFilesInTheDrive(AccountType type)
        {
            SignIn(type);
            var onedrive = new LanreviaOneDrive();
            // The names carry the account type, so the two theory cases write separate files.
            string name1 = type + "-1.pdf", name2 = type + "-2.pdf";
            Assert.True(onedrive.OneDriveUpload(type, _cloud.NewFile(name1, "one")));
            Assert.True(onedrive.OneDriveUpload(type, _cloud.NewFile(name2, "two")));
            Assert.Equal("one", File.ReadAllText(_cloud.Stored("onedrive", name1)));
            Assert.Equal("two", File.ReadAllText(_cloud.Stored("onedrive", name2)));
        }

        [Theory]
        [InlineData(AccountType.Personal)]
        [InlineData(AccountType.Business)]
        public void RevokeClearsThatAccountTypeOnly(AccountType type)
        {
            var settings = SignIn(type);
            AccountType other = type == AccountType.Personal ? AccountType.Business : AccountType.Personal;
            // Seeding the other type's key shows that revoke touches only the keys of the type it
            // is given.
            settings[AccessKey(other)] = "kept";
            LanreviaOneDrive.OneDriveRevokeAccess(type);
            Assert.Equal("", settings[AccessKey(type)]);
            Assert.Equal("kept", settings[AccessKey(other)]);
            Assert.Equal("", LanreviaOneDrive.GetCurrentUserName(type));
            Assert.False(new LanreviaOneDrive().OneDriveUpload(type, _cloud.NewFile("late.pdf", "x")));
        }
    }
}
