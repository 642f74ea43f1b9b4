/*
 * Drives the Dropbox wrapper through sign-in, upload and revoke against endpoints served by the
 * shared CloudFixture. Each test starts from SignIn, which loads a settings dictionary into static
 * state, asks for the authorization URL, answers it through the fixture's consent step and hands
 * the code back. Later assertions read that same dictionary, because the wrapper writes the access
 * token into it. The static user name and authorized flag stay set between calls.
 */
using System.Collections.Generic;
using System.IO;
using LanreviaDropboxService;
using LanvaNia.Dropbox;
using Xunit;

namespace Tests
{
    public class DropboxTests : IClassFixture<CloudFixture>
    {
        private readonly CloudFixture _cloud;

        public DropboxTests(CloudFixture cloud)
        {
            _cloud = cloud;
        }

        /// <summary>
        /// Returns the loaded dictionary itself rather than a copy, so tests can see what the
        /// wrapper stored in it. The access token slot starts empty and sign-in fills it.
        /// </summary>
        private Dictionary<string, string> SignIn()
        {
            var settings = new Dictionary<string, string>
            {
                { DropboxCredential.DROPBOX_SERVICE_APP_KEY, "dropbox-key" }, { DropboxCredential.DROPBOX_SERVICE_APP_SECRET, "dropbox-secret" },
                { DropboxCredential.DROPBOX_SERVICE_AUTHORIZATION_ENDPOINT, _cloud.Url("dropbox/oauth2/authorize") },
                { DropboxCredential.DROPBOX_SERVICE_TOKEN_ENDPOINT, _cloud.Url("dropbox/oauth2/token") },
                { DropboxCredential.DROPBOX_SERVICE_API_ENDPOINT, _cloud.Url("dropbox/2") },
                { DropboxCredential.DROPBOX_SERVICE_CONTENT_ENDPOINT, _cloud.Url("dropbox/content/2") },
                { DropboxCredential.DROPBOX_SERVICE_ACCESS_TOKEN, "" }
            };
            LanreviaDropbox.LoadUpDropboxCustomSettings(settings);
            var dropbox = new LanreviaDropbox();
            string url = dropbox.GetServiceAuthorizationUrl();
            Assert.StartsWith(_cloud.Url("dropbox/oauth2/authorize?response_type=code&client_id=dropbox-key"), url);
            // With true, the consent code is exchanged for a token, which the second test finds
            // stored in the dictionary.
            dropbox.ServiceAuthorizationCodes(true, _cloud.Consent(url)["code"]);
            return settings;
        }

        [Fact]
        public void NothingIsAuthorizedBeforeSettingsAreLoaded()
        {
            // Loading null clears the static settings, so the later calls have no keys and the URL
            // comes back empty instead of throwing.
            LanreviaDropbox.LoadUpDropboxCustomSettings(null);
            Assert.Null(LanreviaDropbox.LoadDownDropboxCustomSettings());
            Assert.False(LanreviaDropbox.IsServiceAuthorized());
            Assert.Equal("", new LanreviaDropbox().GetServiceAuthorizationUrl());
        }

        [Fact]
        public void SignInStoresTheTokenAndTheAccountEmail()
        {
            var settings = SignIn();
            Assert.StartsWith("at-", settings[DropboxCredential.DROPBOX_SERVICE_ACCESS_TOKEN]);
            Assert.Equal(CloudFixture.Email, LanreviaDropbox.GetCurrentUserName());
            Assert.True(LanreviaDropbox.IsServiceAuthorized());

            string token = settings[DropboxCredential.DROPBOX_SERVICE_ACCESS_TOKEN];
            // With false the code argument is not exchanged, and the stored token stays as it was.
            new LanreviaDropbox().ServiceAuthorizationCodes(false, "ignored");
            Assert.Equal(token, settings[DropboxCredential.DROPBOX_SERVICE_ACCESS_TOKEN]);
        }

        [Fact]
        public void UploadPutsTheFilesInTheAppFolder()
        {
            SignIn();
            var dropbox = new LanreviaDropbox();
            Assert.True(dropbox.DropboxUpload(_cloud.NewFile("scan1.pdf", "one")));
            Assert.True(dropbox.DropboxUpload(_cloud.NewFile("scan2.pdf", "two")));
            Assert.Equal("one", File.ReadAllText(_cloud.Stored("dropbox", "scan1.pdf")));
            Assert.Equal("two", File.ReadAllText(_cloud.Stored("dropbox", "scan2.pdf")));
            // A path that does not exist yields false rather than an exception.
            Assert.False(dropbox.DropboxUpload(Path.Combine(_cloud.Store, "missing.pdf")));
        }

        [Fact]
        public void RevokeClearsTheTokenAndTheUserName()
        {
            var settings = SignIn();
            LanreviaDropbox.DropboxRevokeAccess();
            Assert.Equal("", settings[DropboxCredential.DROPBOX_SERVICE_ACCESS_TOKEN]);
            Assert.Equal("", LanreviaDropbox.GetCurrentUserName());
            // After revoke, the blanked token makes uploads fail.
            Assert.False(new LanreviaDropbox().DropboxUpload(_cloud.NewFile("late.pdf", "x")));
        }
    }
}
