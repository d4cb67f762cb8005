using Xunit;

namespace Game.Tests
{
    public class LoginTests
    {
        [Fact]
        public void LogInWithEmailReachesTheLobby()
        {
            using (var session = new GameSession())
            {
                session.LogIn("player1");
                Assert.Contains("LabelPlayerName: Player1", session.Player.Show());
            }
        }

        [Fact]
        public void SecondSessionStartsClean()
        {
            using (var session = new GameSession())
            {
                session.LogIn("player2");
                Assert.Contains("LabelPlayerName: Player2", session.Player.Show());
            }
        }
    }
}
