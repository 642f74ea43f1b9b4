/*
 * Connects the program to Evernote on a shared settings dictionary. GetAuthorizationUrl obtains a
 * temporary token through OAuthRequest and keeps its secret in the static TemporarySecrets map.
 * ServiceAccessTokens later signs the exchange of that token and its verifier with the kept
 * secret. It then saves the access values through EvernoteCredential and asks the user store for
 * the email through Call. AuthorizeAndUpload encodes a note carrying the file as Thrift structs
 * and sends it to the note store through Call. Because the secrets live only in process memory,
 * both halves of the sign-in must run in the same process.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Security.Cryptography;
using JalteVo.Authorization;
using LanreviaLogHandler;

namespace JalteVo
{
    /// <summary>
    /// Evernote sign-in (OAuth 1.0a against EvernoteHostUrl, PLAINTEXT signatures), the account's
    /// email from the user store, and notes carrying a file from the note store, on the settings
    /// that EvernoteCredential reads and writes.
    /// </summary>
    public class EvernoteAuthorization
    {
        /// <summary>
        /// Thrift field ids of the Evernote structs built or read here: the user's email; the
        /// note's title, content and resources; a resource's data, mime and attributes; the data's
        /// hash, size and body; and the attributes' file name and attachment flag.
        /// </summary>
        private const short USER_EMAIL = 3;
        private const short NOTE_TITLE = 2, NOTE_CONTENT = 3, NOTE_RESOURCES = 13;
        private const short RESOURCE_DATA = 3, RESOURCE_MIME = 4, RESOURCE_ATTRIBUTES = 11;
        private const short DATA_HASH = 1, DATA_SIZE = 2, DATA_BODY = 3;
        private const short ATTRIBUTES_FILE_NAME = 10, ATTRIBUTES_ATTACHMENT = 11;

        /// <summary>
        /// The secret of each temporary token, needed to sign its exchange for the access token.
        /// </summary>
        private static readonly Dictionary<string, string> TemporarySecrets = new Dictionary<string, string>();

        public static bool IsServiceAuthorized(Dictionary<string, string> dicSettings)
        {
            // A null dictionary gives false without building a credential.
            return dicSettings != null && new EvernoteCredential(dicSettings).IsServiceAuthenticationAvailable();
        }

        /// <summary>
        /// A request to the OAuth endpoint, signed with the consumer secret and the token secret;
        /// the reply's form fields, or null when the status is not OK.
        /// </summary>
        private static Dictionary<string, string> OAuthRequest(EvernoteCredential credential, string tokenSecret, params string[] nameValues)
        {
            // PLAINTEXT signing makes the signature the escaped consumer secret and token secret
            // joined by &, escaped again as a query value. For example, secrets ab and cd give
            // ab&cd, sent as ab%26cd. An empty token secret still leaves the trailing &.
            var query = new List<string>
            {
                "oauth_consumer_key=" + Uri.EscapeDataString(credential.ConsumerKey ?? string.Empty),
                "oauth_signature_method=PLAINTEXT",
                "oauth_signature=" + Uri.EscapeDataString(Uri.EscapeDataString(credential.ConsumerSecret ?? string.Empty) + "&" + Uri.EscapeDataString(tokenSecret)),
                "oauth_timestamp=" + DateTimeOffset.UtcNow.ToUnixTimeSeconds(),
                "oauth_nonce=" + Guid.NewGuid().ToString("N"),
                "oauth_version=1.0"
            };
            // Extra parameters come in name-value pairs; only the values are escaped, so names
            // must already be query-safe.
            for (int i = 0; i < nameValues.Length; i += 2)
                query.Add(nameValues[i] + "=" + Uri.EscapeDataString(nameValues[i + 1]));
            using (var httpClient = new HttpClient())
            {
                // Sends a GET with every OAuth parameter in the query string to the host's /oauth
                // path.
                HttpResponseMessage result = httpClient.GetAsync(credential.EvernoteHost + "/oauth?" + string.Join("&", query)).Result;
                if (result.StatusCode != HttpStatusCode.OK)
                    return null;
                // Splits the form-encoded reply on & and each pair on its first = only, so values
                // containing = survive. A pair with no = maps to an empty value. An empty body
                // yields one empty key, and a repeated name makes ToDictionary throw.
                return result.Content.ReadAsStringAsync().Result.Split('&').Select(p => p.Split(new[] { '=' }, 2))
                    .ToDictionary(p => Uri.UnescapeDataString(p[0]), p => p.Length > 1 ? Uri.UnescapeDataString(p[1]) : string.Empty);
            }
        }

        /// <summary>
        /// Gets temporary credentials, then gives the address where the user authorises them.
        /// </summary>
        public static string GetAuthorizationUrl(Dictionary<string, string> dicSettings)
        {
            if (dicSettings == null)
                return string.Empty;
            try
            {
                var credential = new EvernoteCredential(dicSettings);
                // oob asks for out-of-band verification, so no callback address is needed. The
                // request is signed with an empty token secret because no token exists yet.
                Dictionary<string, string> temporary = OAuthRequest(credential, string.Empty, "oauth_callback", "oob");
                if (temporary == null || !temporary.ContainsKey("oauth_token"))
                    return string.Empty;
                // Locked because the static map is shared across calls and threads. Entries are
                // keyed by temporary token and are not removed by this class.
                lock (TemporarySecrets)
                    TemporarySecrets[temporary["oauth_token"]] = temporary.ContainsKey("oauth_token_secret") ? temporary["oauth_token_secret"] : string.Empty;
                // The user opens this address to approve the temporary token.
                return credential.EvernoteHost + "/OAuth.action?oauth_token=" + Uri.EscapeDataString(temporary["oauth_token"]);
            }
            catch (Exception ex)
            {
                // Any failure, including a network error, is logged and yields an empty address,
                // the same as a refused request.
                LogHandler.LogError(ex);
                return string.Empty;
            }
        }

        /// <summary>
        /// One Thrift call over HTTP; the reply's result struct, or null on a failed call.
        /// </summary>
        private static Dictionary<short, object> Call(string url, string method, Dictionary<short, object> arguments)
        {
            using (var httpClient = new HttpClient())
            {
                // Each HTTP request carries exactly one message, so the sequence id is always 1.
                var content = new ByteArrayContent(Thrift.WriteMessage(method, Thrift.CALL, 1, arguments));
                content.Headers.ContentType = new MediaTypeHeaderValue("application/x-thrift");
                HttpResponseMessage result = httpClient.PostAsync(url, content).Result;
                if (result.StatusCode != HttpStatusCode.OK)
                    return null;
                string name;
                byte type;
                Dictionary<short, object> reply = Thrift.ReadMessage(result.Content.ReadAsByteArrayAsync().Result, out name, out type);
                // Field 0 of the result struct holds a successful return value. An EXCEPTION
                // message, or a reply carrying only a declared exception field, gives null.
                return type == Thrift.REPLY && reply.ContainsKey(0) ? (Dictionary<short, object>)reply[0] : null;
            }
        }

        public static Dictionary<string, string> ServiceAccessTokens(Dictionary<string, string> dicSettings, out string emailAddress, string oauthToken, string oauthVerifier)
        {
            emailAddress = string.Empty;
            if (dicSettings == null)
                return null;
            try
            {
                var credential = new EvernoteCredential(dicSettings);
                string secret;
                lock (TemporarySecrets)
                    TemporarySecrets.TryGetValue(oauthToken, out secret);
                Dictionary<string, string> access = OAuthRequest(credential, secret ?? string.Empty, "oauth_token", oauthToken, "oauth_verifier", oauthVerifier);
                // A refused exchange returns the settings unchanged, with no email.
                if (access == null)
                    return dicSettings;
                // dicSettings is replaced by what AddServiceCredentials returns, and that is what
                // this method gives back.
                dicSettings = credential.AddServiceCredentials(access);
                // getUser takes the access token as argument 1; the email is then read from the
                // returned User struct.
                Dictionary<short, object> user = Call(credential.EvernoteHost + "/edam/user", "getUser", new Dictionary<short, object> { { 1, credential.AccessToken } });
                // Thrift.Text gives null both when Call failed and when the field is absent, so
                // the email falls back to empty.
                emailAddress = Thrift.Text(user, USER_EMAIL) ?? string.Empty;
            }
            catch (Exception ex)
            {
                LogHandler.LogError(ex);
            }
            return dicSettings;
        }

        private static string MimeType(string fileName)
        {
            // Only the extension decides, case-insensitively: scan.PDF gives application/pdf, and
            // a name with no extension falls to application/octet-stream.
            switch (Path.GetExtension(fileName).ToLowerInvariant())
            {
                case ".pdf": return "application/pdf";
                case ".jpg": case ".jpeg": return "image/jpeg";
                case ".png": return "image/png";
                case ".tif": case ".tiff": return "image/tiff";
                default: return "application/octet-stream";
            }
        }

        /// <summary>
        /// Creates a note titled with the file name that carries the file as its attachment.
        /// </summary>
        public static bool AuthorizeAndUpload(Dictionary<string, string> dicSettings, string path, string fileName)
        {
            // Checks the file before reading, so a missing file returns false instead of throwing.
            if (!IsServiceAuthorized(dicSettings) || !File.Exists(path))
                return false;
            var credential = new EvernoteCredential(dicSettings);
            byte[] body = File.ReadAllBytes(path);
            byte[] hash;
            // The note refers to its resource by the MD5 of the bytes. The same hash goes both
            // into the data struct and into the en-media tag, so the two stay linked.
            using (MD5 md5 = MD5.Create())
                hash = md5.ComputeHash(body);
            string mime = MimeType(fileName);
            // The ENML body holds only an en-media element naming the resource by mime and
            // lowercase hex hash; for example, bytes 0A FF are written as 0aff.
            string content = "<?xml version=\"1.0\" encoding=\"UTF-8\"?><!DOCTYPE en-note SYSTEM \"http://xml.evernote.com/pub/enml2.dtd\"><en-note><en-media type=\""
                + mime + "\" hash=\"" + string.Concat(hash.Select(b => b.ToString("x2"))) + "\"/></en-note>";
            // The resource struct nests the data struct and an attributes struct that marks the
            // file as an attachment under its name.
            var resource = new Dictionary<short, object>
            {
                { RESOURCE_DATA, new Dictionary<short, object> { { DATA_HASH, hash }, { DATA_SIZE, body.Length }, { DATA_BODY, body } } },
                { RESOURCE_MIME, mime },
                { RESOURCE_ATTRIBUTES, new Dictionary<short, object> { { ATTRIBUTES_FILE_NAME, fileName }, { ATTRIBUTES_ATTACHMENT, true } } }
            };
            // NOTE_RESOURCES is a list, and Thrift writes its element type from the first entry,
            // which is a struct.
            var note = new Dictionary<short, object>
            {
                { NOTE_TITLE, fileName },
                { NOTE_CONTENT, content },
                { NOTE_RESOURCES, new List<object> { resource } }
            };
            // createNote takes the token as argument 1 and the note as argument 2; any reply
            // carrying field 0 counts as success.
            return Call(credential.NotebookUrl, "createNote", new Dictionary<short, object> { { 1, credential.AccessToken }, { 2, note } }) != null;
        }

        public static Dictionary<string, string> RevokeServiceAccess(Dictionary<string, string> dicSettings)
        {
            // Revoking only clears the local values; no request is sent to Evernote.
            return dicSettings == null ? null : new EvernoteCredential(dicSettings).ClearCredentials();
        }
    }
}
