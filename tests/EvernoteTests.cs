/*
 * Exercises the Evernote wrapper's OAuth sign-in, note upload and revoke against the CloudFixture
 * service. SignIn loads the consumer key, secret and host, then requests an authorization URL
 * carrying a temporary token. It takes the oauth_token and oauth_verifier from the fixture's
 * consent reply and trades them for access. The wrapper then fills further keys of the same
 * dictionary from the access reply, and the tests read those back along with the static user name.
 */
using System.Collections.Generic;
using System.IO;
using JalteVo.Authorization;
using LanvaNia.Evernote;
using Xunit;

namespace Tests
{
    public class EvernoteTests : IClassFixture<CloudFixture>
    {
        private readonly CloudFixture _cloud;

        public EvernoteTests(CloudFixture cloud)
        {
            _cloud = cloud;
        }

        private Dictionary<string, string> SignIn()
        {
            var settings = new Dictionary<string, string>
            {
                { EvernoteCredential.EVERNOTE_SERVICE_CONSUMER_KEY, "evernote-key" },
                { EvernoteCredential.EVERNOTE_SERVICE_CONSUMER_SECRET, "evernote-secret" },
                { EvernoteCredential.EVERNOTE_SERVICE_HOST_URL, _cloud.Url("evernote") }
            };
            LanreviaEvernote.LoadEvernoteCustomSettings(settings);
            // Unlike the Dropbox wrapper, loading null here keeps the earlier dictionary, which
            // the next assertion checks by reference.
            LanreviaEvernote.LoadEvernoteCustomSettings(null);
            Assert.Same(settings, LanreviaEvernote.UnLoadEvernoteCustomSettings());
            var evernote = new LanreviaEvernote();
            string url = evernote.GetServiceAuthorizationUrl();
            Assert.StartsWith(_cloud.Url("evernote/OAuth.action?oauth_token=temp-"), url);
            var consent = _cloud.Consent(url);
            evernote.ServiceAccessTokens(consent["oauth_token"], consent["oauth_verifier"]);
            return settings;
        }

        [Fact]
        public void SignInStoresTheAccessReplyAndTheAccountEmail()
        {
            var settings = SignIn();
            // The access reply is split into separate keys: the token itself, the note store URL
            // and web API prefix for shard s1, and the user id 1.
            Assert.StartsWith("S=s1:U=1:", settings[EvernoteCredential.EVERNOTE_SERVICE_ACCESS_TOKEN]);
            Assert.Equal(_cloud.Url("evernote/shard/s1/notestore"), settings[EvernoteCredential.EVERNOTE_SERVICE_NOTEBOOK_URL]);
            Assert.Equal("1", settings[EvernoteCredential.EVERNOTE_SERVICE_AUTHORIZED_USER_ID]);
            Assert.Equal(_cloud.Url("evernote/shard/s1/"), settings[EvernoteCredential.EVERNOTE_SERVICE_WEB_API_PREFIX_URL]);
            Assert.Equal(CloudFixture.Email, LanreviaEvernote.GetCurrentUserName());
            Assert.True(LanreviaEvernote.IsServiceAuthorized());

            string token = settings[EvernoteCredential.EVERNOTE_SERVICE_ACCESS_TOKEN];
            // An empty verifier is not exchanged, so the stored token is unchanged.
            new LanreviaEvernote().ServiceAccessTokens("temp-token", "");
            Assert.Equal(token, settings[EvernoteCredential.EVERNOTE_SERVICE_ACCESS_TOKEN]);
        }

        [Fact]
        public void UploadCreatesANoteCarryingEachFile()
        {
            SignIn();
            var evernote = new LanreviaEvernote();
            Assert.True(evernote.EvernoteUpload(_cloud.NewFile("receipt.pdf", "one")));
            Assert.True(evernote.EvernoteUpload(_cloud.NewFile("card.jpg", "two")));
            Assert.Equal("one", File.ReadAllText(_cloud.Stored("evernote", "receipt.pdf")));
            Assert.Equal("two", File.ReadAllText(_cloud.Stored("evernote", "card.jpg")));
            // An empty path gives false.
            Assert.False(evernote.EvernoteUpload(""));
        }

        [Fact]
        public void RevokeBlanksTheKeysAndTheUserName()
        {
            var settings = SignIn();
            LanreviaEvernote.EvernoteRevokeAccess();
            // Revoke blanks keys to empty strings rather than removing them, so indexing the
            // dictionary afterwards still works.
            Assert.Equal("", settings[EvernoteCredential.EVERNOTE_SERVICE_ACCESS_TOKEN]);
            Assert.Equal("", settings[EvernoteCredential.EVERNOTE_SERVICE_NOTEBOOK_URL]);
            Assert.Equal("", LanreviaEvernote.GetCurrentUserName());
            Assert.False(LanreviaEvernote.IsServiceAuthorized());
        }
    }
}
