/*
 * Exercises LanreviaBox's sign-in, upload, token refresh and revoke against the fixture's
 * CloudServer, with the constructor pointing every Box endpoint setting at that server. Each test
 * signs in through SignIn, which hands LanreviaBox a fresh settings dictionary and completes the
 * consent step. The test then inspects that same dictionary to see what the code under test wrote.
 * Because the settings are loaded and read back through static calls, tests share them, and the
 * fixture's assembly attribute keeps tests from running in parallel.
 */
using System;
using System.Collections.Generic;
using System.IO;
using LanvaNia.Box;
using RenreLia;
using Xunit;

namespace Tests
{
    public class BoxTests : IClassFixture<CloudFixture>
    {
        private readonly CloudFixture _cloud;

        /// <summary>
        /// xUnit builds a new instance for each test, so every test re-points the authorize, token,
        /// revoke, API and upload URLs at the fixture server before it runs.
        /// </summary>
        public BoxTests(CloudFixture cloud)
        {
            _cloud = cloud;
            var s = RenreLia.Properties.Settings.Default;
            s["BoxAuthorizeUrl"] = cloud.Url("box/api/oauth2/authorize");
            s["BoxTokenUrl"] = cloud.Url("box/oauth2/token");
            s["BoxRevokeUrl"] = cloud.Url("box/oauth2/revoke");
            s["BoxApiUrl"] = cloud.Url("box/2.0");
            s["BoxUploadUrl"] = cloud.Url("box/upload/2.0");
        }

        /// <summary>
        /// Each call returns a new dictionary with blank tokens, so a sign-in starts from nothing.
        /// The refresh and issued keys must already exist, because the credential tests show that a
        /// save writes only keys the dictionary already has.
        /// </summary>
        private static Dictionary<string, string> NewSettings() => new Dictionary<string, string>
        {
            { BoxCredentials.BOX_SERVICE_CLIENT_ID, "box-client" }, { BoxCredentials.BOX_SERVICE_CLIENT_SECRET, "box-secret" },
            { BoxCredentials.BOX_SERVICE_ACCESS_TOKEN, "" }, { BoxCredentials.BOX_SERVICE_REFRESH_TOKEN, "" }, { BoxCredentials.BOX_SERVICE_TOKEN_ISSUED, "" }
        };

        private Dictionary<string, string> SignIn()
        {
            var settings = NewSettings();
            LanreviaBox.LoadUpBoxCustomSettings(settings);
            // Loading null afterwards must leave the earlier dictionary in place, which the next
            // assertion checks by reference.
            LanreviaBox.LoadUpBoxCustomSettings(null);
            Assert.Same(settings, LanreviaBox.LoadDownBoxCustomSettings());
            var box = new LanreviaBox();
            string url = box.GetBoxServiceAuthorizationURL();
            // The URL must start with the configured authorize address, the code response type and
            // the client id taken from the settings.
            Assert.StartsWith(_cloud.Url("box/api/oauth2/authorize?response_type=code&client_id=box-client"), url);
            // Consent yields the redirect's query values, and their code is exchanged for tokens
            // here.
            box.BoxAuthenticatedCodes(_cloud.Consent(url)["code"]);
            return LanreviaBox.LoadDownBoxCustomSettings();
        }

        [Fact]
        public void SignInStoresTheTokensAndTheAccountEmail()
        {
            // Revoking first clears any sign-in left behind by an earlier test, because the
            // settings are shared through static calls.
            LanreviaBox.BoxRevokeAccess();
            Assert.False(LanreviaBox.IsBoxServiceAuthenticated());
            var settings = SignIn();
            Assert.StartsWith("at-", settings[BoxCredentials.BOX_SERVICE_ACCESS_TOKEN]);
            Assert.StartsWith("rt-", settings[BoxCredentials.BOX_SERVICE_REFRESH_TOKEN]);
            Assert.Equal(CloudFixture.Email, LanreviaBox.GetCurrentUserName());
            Assert.True(LanreviaBox.IsBoxServiceAuthenticated());

            string token = settings[BoxCredentials.BOX_SERVICE_ACCESS_TOKEN];
            // An empty code must not overwrite the stored access token.
            new LanreviaBox().BoxAuthenticatedCodes("");
            Assert.Equal(token, LanreviaBox.LoadDownBoxCustomSettings()[BoxCredentials.BOX_SERVICE_ACCESS_TOKEN]);
        }

        [Fact]
        public void UploadKeepsEachFileAndRenamesARepeatedName()
        {
            SignIn();
            var box = new LanreviaBox();
            // Two separate files share the name report.pdf, so the third upload collides with the
            // first.
            string first = _cloud.NewFile("report.pdf", "first"), second = _cloud.NewFile("report.pdf", "second");
            Assert.True(box.BoxUpload(first));
            Assert.True(box.BoxUpload(_cloud.NewFile("notes.txt", "notes")));
            Assert.True(box.BoxUpload(second));
            Assert.Equal("first", File.ReadAllText(_cloud.Stored("box", "report.pdf")));
            // The colliding upload is stored with _repeatedFile inserted before the extension, and
            // the first file keeps its content.
            Assert.Equal("second", File.ReadAllText(_cloud.Stored("box", "report_repeatedFile.pdf")));
            Assert.True(File.Exists(_cloud.Stored("box", "notes.txt")));
            // An empty path makes the upload return false.
            Assert.False(box.BoxUpload(""));

            // A repeated name whose renamed retry is refused: the name grows past what a name may hold.
            string longName = new string('n', 240) + ".pdf";
            Assert.True(box.BoxUpload(_cloud.NewFile(longName, "first")));
            Assert.False(box.BoxUpload(_cloud.NewFile(longName, "second")));
        }

        [Fact]
        public void AnExpiredAccessTokenIsRefreshedBeforeTheUpload()
        {
            var settings = SignIn();
            string token = settings[BoxCredentials.BOX_SERVICE_ACCESS_TOKEN];
            // Backdating the issue time by a minute sets up the refresh this test relies on. The
            // changed access token afterwards shows the refresh ran and wrote into the same
            // dictionary.
            settings[BoxCredentials.BOX_SERVICE_TOKEN_ISSUED] = DateTime.Now.AddMinutes(-1).ToString();
            Assert.True(new LanreviaBox().BoxUpload(_cloud.NewFile("expired.txt", "x")));
            Assert.NotEqual(token, settings[BoxCredentials.BOX_SERVICE_ACCESS_TOKEN]);
            Assert.True(File.Exists(_cloud.Stored("box", "expired.txt")));
        }

        [Fact]
        public void RevokeBlanksTheTokensAndTheUserName()
        {
            var settings = SignIn();
            LanreviaBox.BoxRevokeAccess();
            Assert.Equal("", settings[BoxCredentials.BOX_SERVICE_ACCESS_TOKEN]);
            Assert.Equal("", settings[BoxCredentials.BOX_SERVICE_REFRESH_TOKEN]);
            Assert.Equal("", LanreviaBox.GetCurrentUserName());
            // Once access is revoked, an upload returns false.
            Assert.False(new LanreviaBox().BoxUpload(_cloud.NewFile("late.txt", "x")));
        }
    }
}
