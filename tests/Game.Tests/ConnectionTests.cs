/*
 * Checks, without running the game, how the backend's login answer becomes credentials or an
 * error, and how HTTPClient reports requests it cannot make. Parse's result is read through Match:
 * the first callback takes the error and the second takes the credentials. Each test puts
 * Assert.Fail in the branch it doesn't expect, so a wrong kind of result fails the test.
 */
using System.Collections.Generic;
using TaldaRio;
using Xunit;

namespace Game.Tests
{
    public class ConnectionTests
    {
        /// <summary>
        /// Returns the error from a parse that must fail; if credentials come back instead, the
        /// test fails and the message names the answer.
        /// </summary>
        static TalsavikCredentials.Error ErrorOf(string answer)
        {
            TalsavikCredentials.Error error = null;
            TalsavikCredentials.Parse(answer).Match(e => error = e, c => Assert.Fail("credentials from " + answer));
            return error;
        }

        [Fact]
        public void BackendAnswerGivesTheSmartFoxLoginAndAccountFlags()
        {
            TalsavikCredentials credentials = null;
            // A full answer; the assertions below expect AuthType "0" and ShowRewards true even
            // though the answer has no field for either.
            TalsavikCredentials.Parse("{\"talsavikToken\":\"tk\",\"username\":\"ana\",\"password\":\"pw\",\"idUser\":42,"
                + "\"idVideoGame\":3,\"environment\":\"ANDROID\",\"showPubli\":true,\"showOfferwalls\":false}")
                .Match(e => Assert.Fail(e.DebugText()), c => credentials = c);

            Assert.Equal("tk", credentials.TalsavikToken);
            Assert.Equal("ana", credentials.Username);
            Assert.Equal("pw", credentials.Password);
            Assert.Equal("0", credentials.AuthType);
            Assert.Equal(42L, credentials.IdUser);
            Assert.Equal(3, credentials.IdVideoGame);
            Assert.True(credentials.ShowPubli);
            Assert.True(credentials.ShowRewards);
            Assert.False(credentials.ShowOfferwalls);
        }

        [Fact]
        public void BackendErrorKeepsItsCodeAndLocaleKey()
        {
            // Code 7 maps to InvalidUserPassword, and the locale key is built from the number,
            // giving PSLoginError.error7.
            var error = ErrorOf("{\"errorCode\":7,\"errorMessage\":\"wrong password\"}");
            Assert.Equal(TalsavikCredentials.ErrorCode.InvalidUserPassword, error.ErrorCode);
            Assert.Equal("wrong password", error.ErrorMessage);
            Assert.Equal("PSLoginError.error7", error.GetLocaleKey());

            // A code with no named member, such as 99, comes back as Unknown rather than as a
            // parse failure.
            Assert.Equal(TalsavikCredentials.ErrorCode.Unknown, ErrorOf("{\"errorCode\":99}").ErrorCode);
        }

        [Fact]
        public void AnswerWithoutLoginIsAParseError()
        {
            // A non-JSON body and a JSON object holding only a username both give ParseError.
            Assert.Equal(TalsavikCredentials.ErrorCode.ParseError, ErrorOf("<html>Bad gateway</html>").ErrorCode);
            Assert.Equal(TalsavikCredentials.ErrorCode.ParseError, ErrorOf("{\"username\":\"ana\"}").ErrorCode);
        }

        [Fact]
        public void RequestToABadUrlAnswersWithAnError()
        {
            var errors = new List<string>();
            Assert.Null(HTTPClient.Instance.Get("http://[", r => errors.Add(r.Error)));
            Assert.Null(HTTPClient.Instance.Post("http://[", r => errors.Add(r.Error), "a=b", null));
            Assert.Null(HTTPClient.Instance.SendForm("http://[", new Dictionary<string, string>(), null, r => errors.Add(r.Error)));
            Assert.Equal(3, errors.Count);
            Assert.All(errors, error => Assert.Contains("UriFormatException", error));
        }

        [Fact]
        public void BundleDownloadLeavesTheCallersParameters()
        {
            var parameters = new Dictionary<string, string> { { "platform", "android" } };
            // Two downloads share one parameter dictionary; afterwards it must still hold only the
            // caller's platform key.
            HTTPClient.Instance.DownloadAssetBundle("http://127.0.0.1:1/bundle", 1, parameters);
            Assert.NotNull(HTTPClient.Instance.DownloadAssetBundle("http://127.0.0.1:1/bundle", 2, parameters));
            Assert.Equal(new[] { "platform" }, parameters.Keys);
        }
    }
}
