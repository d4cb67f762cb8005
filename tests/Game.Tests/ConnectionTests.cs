using TaldaRio;
using Xunit;

namespace Game.Tests
{
    public class ConnectionTests
    {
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
            var error = ErrorOf("{\"errorCode\":7,\"errorMessage\":\"wrong password\"}");
            Assert.Equal(TalsavikCredentials.ErrorCode.InvalidUserPassword, error.ErrorCode);
            Assert.Equal("wrong password", error.ErrorMessage);
            Assert.Equal("PSLoginError.error7", error.GetLocaleKey());

            Assert.Equal(TalsavikCredentials.ErrorCode.Unknown, ErrorOf("{\"errorCode\":99}").ErrorCode);
        }

        [Fact]
        public void AnswerWithoutLoginIsAParseError()
        {
            Assert.Equal(TalsavikCredentials.ErrorCode.ParseError, ErrorOf("<html>Bad gateway</html>").ErrorCode);
            Assert.Equal(TalsavikCredentials.ErrorCode.ParseError, ErrorOf("{\"username\":\"ana\"}").ErrorCode);
        }
    }
}
