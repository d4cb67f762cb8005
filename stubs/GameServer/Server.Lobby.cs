// Stand-in for the game's servers: lobby requests (ping, time, player data, users, chat, reward actions, campaigns v1,
// rankings).
using System;
using System.Linq;
using Sfs2X.Entities.Data;

namespace GameServer
{
    public partial class Server
    {
        private void RegisterLobbyHandlers()
        {
            handlers["lobby.ping"] = (user, p, room) =>
            {
                var pong = new SFSObject();
                pong.PutInt("u", users.Count);
                pong.PutInt("r", rooms.Count(r => r.IsGame && r.Game != null));
                pong.PutInt("cg", user.Account.Gifts.Count);
                SendExtension(user, "lobby.pong", pong);
            };
            handlers["lobby.timeserver"] = (user, p, room) =>
            {
                var time = new SFSObject();
                time.PutLong("t", Now);
                SendExtension(user, "lobby.timeserver", time);
            };
            handlers["lobby.userVariables"] = (user, p, room) => SendAccount(user, p, "lobby.userVariables");
            handlers["lobby.basicVariables"] = (user, p, room) => SendAccount(user, p, "lobby.basicVariables");
            handlers["lobby.profile"] = (user, p, room) => SendAccount(user, p, "lobby.profile");
            handlers["lobby.listRanges"] = (user, p, room) => SendExtension(user, "lobby.listRanges", Section(Data.Ranges, "loyalty", "status"));
            handlers["lobby.listUsers"] = (user, p, room) =>
            {
                var list = new SFSArray();
                foreach (var other in users.Where(u => u != user))
                {
                    var row = new SFSArray();
                    row.AddLong(other.Account.TalsavikId);
                    row.AddUtfString(other.Account.Nickname);
                    row.AddInt(other.Id);
                    row.AddUtfString(other.Account.Country);
                    row.AddBool(true);
                    row.AddUtfString("");
                    row.AddLong(other.Account.Coins);
                    row.AddInt(other.Account.Credits);
                    row.AddInt(other.Account.Level);
                    list.AddSFSArray(row);
                }
                var answer = new SFSObject();
                answer.PutSFSArray("ud", list);
                SendExtension(user, "lobby.listUsers", answer);
            };
            handlers["lobby.message"] = (user, p, room) =>
            {
                var message = new SFSObject();
                message.PutUtfString("m", p.GetUtfString("m"));
                message.PutUtfString("l", p.ContainsKey("l") ? p.GetUtfString("l") : "");
                message.PutUtfString("n", user.Account.Nickname);
                message.PutLong("id", user.Account.TalsavikId);
                var receivers = p.ContainsKey("id") ? users.Where(u => u.Account.TalsavikId == p.GetLong("id") || u == user) : users.Where(u => u.Session.Groups.Contains("chats"));
                foreach (var receiver in receivers.ToList())
                    SendExtension(receiver, "lobby.message", message);
            };
            handlers["lobby.changeNickname"] = (user, p, room) =>
            {
                var nickname = p.GetUtfString("nickname");
                bool valid = !string.IsNullOrWhiteSpace(nickname) && Data.Users.All(a => a == user.Account || a.Nickname != nickname);
                if (valid && !p.GetBool("test"))
                    user.Account.Nickname = nickname;
                var answer = new SFSObject();
                answer.PutBool("valid", valid);
                answer.PutUtfString("nickname", nickname);
                SendExtension(user, "lobby.changeNickname", answer);
            };
            // The client has no listener for the answers of these: nothing is sent back.
            foreach (var ignored in new[] { "lobby.clientready", "lobby.admin", "lobby.report", "lobby.resendValidationMail0",
                "lobby.dailybonus", "lobby.collectbonus" })
                handlers[ignored] = (user, p, room) => { };
            handlers["lobby.action"] = (user, p, room) => RewardAction(user.Account, p.GetUtfString("d"), p.ContainsKey("u") ? p.GetInt("u") : 1);
            handlers["lobby.haveRewardAction"] = handlers["lobby.action"];

            // Campaigns v1: those of the data file still running (df, end time in ms, absent or later than now) that the player
            // has not accepted.
            handlers["campaign.list"] = (user, p, room) =>
            {
                var list = Section(Data.Campaigns, "c", "a", "pk");
                list.PutSFSArray("c", GameData.ToArray(list.GetSFSArray("c").Cast<ISFSObject>()
                    .Where(c => (!c.ContainsKey("df") || c.GetLong("df") > Now) && !user.Account.AcceptedCampaigns.Contains(c.GetInt("id")))));
                SendExtension(user, "campaign.list", list);
            };
            handlers["campaign.showed"] = (user, p, room) =>
            {
                if (p.GetBool("a"))
                    user.Account.AcceptedCampaigns.Add(p.GetInt("ad"));
            };
            handlers["campaign.grantFastPromo"] = (user, p, room) =>
            {
                var answer = new SFSObject();
                answer.PutUtfString("status", "INVALID");
                SendExtension(user, "campaign.grantFastPromo", answer);
            };

            handlers["ranking.rankingstatus"] = (user, p, room) =>
            {
                var answer = new SFSObject();
                answer.PutSFSArray("rt", Ranking());
                var today = DateTime.UtcNow.Date;
                answer.PutLong("nr", new DateTimeOffset(today.AddDays(7 - ((int)today.DayOfWeek + 6) % 7)).ToUnixTimeMilliseconds());
                if (Data.RankingReward.ValueKind == System.Text.Json.JsonValueKind.Object)
                    answer.PutSFSObject("rw", GameData.ToObject(Data.RankingReward));
                SendExtension(user, "ranking.rankingstatus", answer);
            };
            handlers["ranking.ranking"] = (user, p, room) =>
            {
                var answer = new SFSObject();
                answer.PutSFSArray("r", Ranking());
                SendExtension(user, "ranking.ranking", answer);
            };
        }

        // A lobby action done usages times: the data file's reward for it, as a "give.action" gift, within the day's limit.
        private void RewardAction(Account account, string action, int usages)
        {
            if (!Data.RewardActions.TryGetValue(action, out var reward))
                return;
            var today = DateTime.UtcNow.Date;
            int times = account.RewardedActions.TryGetValue(action, out var done) && done.Day == today ? done.Times : 0;
            int rewarded = Math.Min(usages, reward.TimesPerDay - times);
            if (rewarded <= 0)
                return;
            account.RewardedActions[action] = (today, times + rewarded);
            Give(account, "give.action", GameData.ToObject(reward.Benefit), rewarded);
        }

        // The variables of the account asked for by id (TalsavikId), or of the sender.
        private void SendAccount(User user, ISFSObject p, string command)
        {
            var account = p.ContainsKey("id") ? Data.Users.FirstOrDefault(a => a.TalsavikId == p.GetLong("id")) : user.Account;
            if (account == null)
                return;
            SendUserVariables(user, account, user.Room, command: command);
        }

        // Week ranking: a friends list row (FriendRow) a player, best first.
        private SFSArray Ranking()
        {
            var rows = new SFSArray();
            foreach (var account in Data.Users.OrderByDescending(a => a.WeekPoints))
                rows.AddSFSArray(FriendRow(account));
            return rows;
        }

        // The named arrays of a data file section, each present (empty when the data file has none).
        private static SFSObject Section(System.Text.Json.JsonElement section, params string[] keys)
        {
            var answer = new SFSObject();
            foreach (var key in keys)
                answer.PutSFSArray(key, GameData.ToArray(section.ValueKind == System.Text.Json.JsonValueKind.Object && section.TryGetProperty(key, out var array)
                    ? GameData.ToObjects(array) : Enumerable.Empty<ISFSObject>()));
            return answer;
        }
    }
}
