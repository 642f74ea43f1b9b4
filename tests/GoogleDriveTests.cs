/*
 * Runs the Google Drive wrapper through OAuth sign-in, token refresh, multipart upload and revoke
 * against CloudFixture endpoints. SignIn loads a dictionary of client values, endpoints and empty
 * token slots into static state, checks the exact authorization URL, and exchanges the consent
 * code for tokens. The wrapper writes the access token, refresh token and issue time into that
 * same dictionary. Tests can therefore age the token by editing the dictionary and then watch an
 * upload replace it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using BelroDex;
using BelroDex.Authorization;
using LanvaNia.GoogleDrive;
using Xunit;

namespace Tests
{
    public class GoogleDriveTests : IClassFixture<CloudFixture>
    {
        private readonly CloudFixture _cloud;

        public GoogleDriveTests(CloudFixture cloud)
        {
            _cloud = cloud;
        }

        /// <summary>
        /// Every token slot starts as an empty string. The tests read them back through the
        /// indexer, which would throw on a missing key.
        /// </summary>
        private Dictionary<string, string> SignIn()
        {
            var settings = new Dictionary<string, string>
            {
                { ApplicationCredential.GOOGLE_DRIVE_SERVICE_CLIENT_ID, "google-client" },
                { ApplicationCredential.GOOGLE_DRIVE_SERVICE_CLIENT_SECRET, "google-secret" },
                { ApplicationCredential.GOOGLE_DRIVE_SERVICE_REDIRECT_URL, "urn:ietf:wg:oauth:2.0:oob" },
                { ApplicationCredential.GOOGLE_DRIVE_SERVICE_RESPONSE_TYPE, "code" },
                { ApplicationCredential.GOOGLE_DRIVE_SERVICE_AUTHORIZATION_ENDPOINT, _cloud.Url("google/o/oauth2/auth") },
                { ApplicationCredential.GOOGLE_DRIVE_SERVICE_TOKEN_ENDPOINT, _cloud.Url("google/token") },
                { ApplicationCredential.GOOGLE_DRIVE_SERVICE_APPLICATION_API_SCOPE, "https://www.googleapis.com/auth/drive.file|email" },
                { GoogleDriveAuthorization.GOOGLE_DRIVE_SERVICE_UPLOAD_ENDPOINT, _cloud.Url("google/upload/drive/v3/files?uploadType=multipart") },
                { GoogleDriveAuthorization.GOOGLE_DRIVE_SERVICE_USER_INFO_ENDPOINT, _cloud.Url("google/oauth2/v2/userinfo") },
                { GoogleDriveAuthorization.GOOGLE_DRIVE_SERVICE_REVOKE_ENDPOINT, _cloud.Url("google/revoke") },
                { ResponseCredential.GOOGLE_DRIVE_SERVICE_GRANT_AUTHORIZATION_TYPE, "authorization_code" },
                { ResponseCredential.GOOGLE_DRIVE_SERVICE_GRANT_REFRESH_TYPE, "refresh_token" },
                { ResponseCredential.GOOGLE_DRIVE_SERVICE_ACCESS_TOKEN, "" },
                { ResponseCredential.GOOGLE_DRIVE_SERVICE_REFRESH_TOKEN, "" },
                { ResponseCredential.GOOGLE_DRIVE_SERVICE_ACCESS_TOKEN_ISSUED, "" }
            };
            LanreviaGoogleDrive.LoadUpGoogleDriveCustomSettings(settings);
            var drive = new LanreviaGoogleDrive();
            string url = drive.GetServiceAuthorizationUrl();
            // The URL lists client_id, redirect_uri, response_type and scope in that order, each
            // percent-encoded. The scope's "|" separator becomes a space (%20), so
            // drive.file|email ends as "drive.file%20email", while ':' and '/' become %3A and %2F.
            Assert.Equal(_cloud.Url("google/o/oauth2/auth?client_id=google-client&redirect_uri=urn%3Aietf%3Awg%3Aoauth%3A2.0%3Aoob&response_type=code&scope=https%3A%2F%2Fwww.googleapis.com%2Fauth%2Fdrive.file%20email"), url);
            drive.ServiceAccessTokens(_cloud.Consent(url)["code"]);
            return settings;
        }

        [Fact]
        public void SignInStoresTheTokensAndTheAccountEmail()
        {
            var settings = SignIn();
            // LoadDown hands back the very dictionary that was loaded, not a copy.
            Assert.Same(settings, LanreviaGoogleDrive.LoadDownGoogleDriveCustomSettings());
            Assert.StartsWith("at-", settings[ResponseCredential.GOOGLE_DRIVE_SERVICE_ACCESS_TOKEN]);
            Assert.StartsWith("rt-", settings[ResponseCredential.GOOGLE_DRIVE_SERVICE_REFRESH_TOKEN]);
            Assert.Equal(CloudFixture.Email, LanreviaGoogleDrive.GetCurrentUserName());
            Assert.True(LanreviaGoogleDrive.IsServiceAuthorized());

            string token = settings[ResponseCredential.GOOGLE_DRIVE_SERVICE_ACCESS_TOKEN];
            // An empty code is not exchanged and leaves the stored token unchanged.
            new LanreviaGoogleDrive().ServiceAccessTokens("");
            Assert.Equal(token, settings[ResponseCredential.GOOGLE_DRIVE_SERVICE_ACCESS_TOKEN]);
        }

        [Fact]
        public void UploadRefreshesAnExpiredTokenAndStoresTheFiles()
        {
            var settings = SignIn();
            string token = settings[ResponseCredential.GOOGLE_DRIVE_SERVICE_ACCESS_TOKEN];
            // An issue time one minute ago is expected to count as expired. The first upload must
            // then refresh and store a new access token before sending the file.
            settings[ResponseCredential.GOOGLE_DRIVE_SERVICE_ACCESS_TOKEN_ISSUED] = DateTime.Now.AddMinutes(-1).ToString();
            var drive = new LanreviaGoogleDrive();
            Assert.True(drive.GoogleDriveUpload(_cloud.NewFile("page1.jpg", "one")));
            Assert.NotEqual(token, settings[ResponseCredential.GOOGLE_DRIVE_SERVICE_ACCESS_TOKEN]);
            Assert.True(drive.GoogleDriveUpload(_cloud.NewFile("page2.jpg", "two")));
            Assert.Equal("one", File.ReadAllText(_cloud.Stored("google", "page1.jpg")));
            Assert.Equal("two", File.ReadAllText(_cloud.Stored("google", "page2.jpg")));
            // A missing file gives false.
            Assert.False(drive.GoogleDriveUpload(Path.Combine(_cloud.Store, "missing.jpg")));
        }

        [Fact]
        public void RevokeBlanksTheTokensAndTheUserName()
        {
            var settings = SignIn();
            LanreviaGoogleDrive.GoogleDriveRevokeUserAccess();
            Assert.Equal("", settings[ResponseCredential.GOOGLE_DRIVE_SERVICE_ACCESS_TOKEN]);
            // Revoke blanks both tokens, and with them the user name and the authorized flag.
            Assert.Equal("", settings[ResponseCredential.GOOGLE_DRIVE_SERVICE_REFRESH_TOKEN]);
            Assert.Equal("", LanreviaGoogleDrive.GetCurrentUserName());
            Assert.False(LanreviaGoogleDrive.IsServiceAuthorized());
        }
    }
}
