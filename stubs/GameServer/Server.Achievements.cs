// Stand-in for the game's servers: the data file's achievements. Each names the least games played (gamesPlayed) and won
// (gamesWon) that earn it; at a game's end the server sends each player the achievements just earned (lobby.achievement),
// the user variable a counts them ([won, total]) and lobby.achievedAchievements answers a player's list (id, achievements).
using System.Collections.Generic;
using System.Linq;
using Sfs2X.Entities.Data;

namespace GameServer
{
    public partial class Server
    {
        // The ids of the achievements each player has earned.
        private readonly Dictionary<Account, HashSet<int>> achieved = new Dictionary<Account, HashSet<int>>();

        private void RegisterAchievementHandlers()
        {
            handlers["lobby.achievedAchievements"] = (user, p, room) =>
            {
                var account = Data.Users.FirstOrDefault(a => a.TalsavikId == p.GetLong("id"));
                if (account == null)
                    return;
                var answer = new SFSObject();
                answer.PutLong("id", account.TalsavikId);
                answer.PutSFSArray("achievements", GameData.ToArray(Achievements().Where(a => Achieved(account).Contains(a.GetInt("id")))));
                SendExtension(user, "lobby.achievedAchievements", answer);
            };
        }

        internal void AwardAchievements(IEnumerable<User> players)
        {
            foreach (var user in players)
                foreach (var achievement in Achievements())
                {
                    bool earned = (!achievement.ContainsKey("gamesPlayed") || user.Account.GamesPlayed >= achievement.GetInt("gamesPlayed"))
                        && (!achievement.ContainsKey("gamesWon") || user.Account.GamesWon >= achievement.GetInt("gamesWon"));
                    if (earned && Achieved(user.Account).Add(achievement.GetInt("id")))
                        SendExtension(user, "lobby.achievement", achievement);
                }
        }

        private HashSet<int> Achieved(Account account) => achieved.TryGetValue(account, out var ids) ? ids : achieved[account] = new HashSet<int>();

        private List<ISFSObject> Achievements() => GameData.ToObjects(Data.Achievements);
    }
}
