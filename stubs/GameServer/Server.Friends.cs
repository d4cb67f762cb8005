// Stand-in for the game's servers: friends, kept in memory between the users of the data file. Over HTTP, under
// /api/user/ (HttpApi.cs), for the player of the talsavik token; lists are {"values":[...],"totalAmount":n}, paged by
// start and max (max -1: all; the count alone is start=-1&max=0):
// GET    friends?start&max                 FriendExtract {"relationship":{"friend":{"id","nickname","realName","locale"},
//                                          "favourite","banned","lastUpdate","authType"},"videoGame":{"id"},
//                                          "videoGameType":{"id","uid"},"server":{"id"} (only while online),"lastLogin"}
// GET    friends/{id}                      one FriendExtract; 404 when not a friend or banned
// DELETE friends/{id}                      ends the friendship on both sides
// PUT    friends/{id}/favourite?value=     the player's favourite mark
// GET    friends/requests?start&max[&sent] requests {"user":{recipient},"friend":{requester},"lastUpdate"}; sent=true only
//                                          the player's own, sent=false only those to the player; totalAmount always counts
//                                          those to the player (the client shows it as the notifications count)
// POST   friends/requests/{id}             asks id (pushes friend.request to id); when id had asked already, they become friends
// PUT    friends/requests/{id}?accept=     answers id's request (accepted: friends, friend.accept {idUser} pushed to id)
// DELETE friends/requests/{id}             withdraws the requests between the player and id
// GET    friends/banned?start&max          {"user":{player},"friend":{banned},"lastUpdate"}
// POST   friends/banned/{id}               bans id: hidden from the player's friends, no requests between them any more
// DELETE friends/banned/{id}               lifts the ban: the friend is back
// GET    matches?start&max                 the player's matches with friends: none are kept
// Others answer {}. Over SFS: lobby.listfriends at login, to both players when they become friends and to online friends
// when the player comes, goes or changes room; friend.online / friend.offline {idUser} to online friends.
using System.Collections.Generic;
using System.Linq;
using System.Net;
using Sfs2X.Entities.Data;

namespace GameServer
{
    public partial class Server
    {
        private readonly List<FriendRequest> friendRequests = new List<FriendRequest>();

        internal class FriendRequest
        {
            public Account From, To;
            public long Time;
        }

        internal class Friendship
        {
            public bool Favourite;
            public long Since;
        }

        private object FriendsApi(Account player, string method, string[] path, System.Collections.Specialized.NameValueCollection query)
        {
            string At(int index) => index < path.Length ? path[index] : null;
            if (At(0) == "matches" && method == "GET")
                return Page(new List<object>(), query);
            if (At(0) != "friends")
                return null;
            var list = At(1) == "requests" || At(1) == "banned" ? At(1) : null;
            var idText = list == null ? At(1) : At(2);
            if (idText == null)
            {
                if (method != "GET")
                    return null;
                switch (list)
                {
                    case "requests":
                        var sent = query["sent"];
                        return Page(friendRequests.Where(r => sent == "true" ? r.From == player : sent == "false" ? r.To == player : r.From == player || r.To == player)
                            .Select(r => FriendRequestJson(r.To, r.From, r.Time)).ToList(), query, friendRequests.Count(r => r.To == player));
                    case "banned":
                        return Page(player.BannedFriends.Select(b => FriendRequestJson(player, AccountOf(b.Key), b.Value)).ToList(), query);
                    default:
                        return Page(player.Friends.Keys.Where(id => !player.BannedFriends.ContainsKey(id)).Select(id => FriendJson(player, AccountOf(id))).ToList(), query);
                }
            }
            var other = long.TryParse(idText, out var id) ? AccountOf(id) : null;
            if (other == null || other == player)
                return null;
            switch (method + " " + (list ?? (At(2) == "favourite" ? "favourite" : "friend")))
            {
                case "GET friend":
                    return player.Friends.ContainsKey(other.TalsavikId) && !player.BannedFriends.ContainsKey(other.TalsavikId) ? FriendJson(player, other) : null;
                case "DELETE friend":
                    Unfriend(player, other);
                    break;
                case "PUT favourite":
                    if (!player.Friends.TryGetValue(other.TalsavikId, out var friendship))
                        return null;
                    friendship.Favourite = query["value"] == "true";
                    break;
                case "POST requests":
                    if (player.Friends.ContainsKey(other.TalsavikId) || player.BannedFriends.ContainsKey(other.TalsavikId) || other.BannedFriends.ContainsKey(player.TalsavikId))
                        return HttpStatusCode.Forbidden;
                    if (friendRequests.Any(r => r.From == other && r.To == player))
                        return AnswerRequest(player, other, true);
                    if (!friendRequests.Any(r => r.From == player && r.To == other))
                    {
                        friendRequests.Add(new FriendRequest { From = player, To = other, Time = Now });
                        foreach (var user in users.Where(u => u.Account == other))
                            SendExtension(user, "friend.request", new SFSObject());
                    }
                    break;
                case "PUT requests":
                    if (!friendRequests.Any(r => r.From == other && r.To == player))
                        return null;
                    return AnswerRequest(player, other, query["accept"] == "true");
                case "DELETE requests":
                    friendRequests.RemoveAll(r => (r.From == player && r.To == other) || (r.From == other && r.To == player));
                    break;
                case "POST banned":
                    friendRequests.RemoveAll(r => (r.From == player && r.To == other) || (r.From == other && r.To == player));
                    player.BannedFriends[other.TalsavikId] = Now;
                    break;
                case "DELETE banned":
                    player.BannedFriends.Remove(other.TalsavikId);
                    break;
                default:
                    return null;
            }
            return new Dictionary<string, object>();
        }

        // The player answers other's request; accepted, they are friends and other hears friend.accept.
        private object AnswerRequest(Account player, Account other, bool accept)
        {
            friendRequests.RemoveAll(r => (r.From == other && r.To == player) || (r.From == player && r.To == other));
            if (accept)
            {
                Befriend(player, other);
                var accepted = new SFSObject();
                accepted.PutLong("idUser", player.TalsavikId);
                foreach (var user in users.Where(u => u.Account == other))
                    SendExtension(user, "friend.accept", accepted);
                foreach (var user in users.Where(u => u.Account == player || u.Account == other))
                    SendFriendsList(user);
            }
            return new Dictionary<string, object>();
        }

        private static void Befriend(Account player, Account other)
        {
            player.Friends[other.TalsavikId] = new Friendship { Since = Now };
            other.Friends[player.TalsavikId] = new Friendship { Since = Now };
        }

        private static void Unfriend(Account player, Account other)
        {
            player.Friends.Remove(other.TalsavikId);
            other.Friends.Remove(player.TalsavikId);
        }

        private Account AccountOf(long talsavikId) => Data.Users.FirstOrDefault(a => a.TalsavikId == talsavikId);

        private static object Page(List<object> values, System.Collections.Specialized.NameValueCollection query, int? total = null)
        {
            int start = int.TryParse(query["start"], out var first) ? System.Math.Max(0, first) : 0;
            int max = int.TryParse(query["max"], out var count) ? count : -1;
            return new Dictionary<string, object>
            {
                { "values", values.Skip(start).Take(max < 0 ? int.MaxValue : max).ToList() },
                { "totalAmount", total ?? values.Count }
            };
        }

        private object FriendJson(Account player, Account friend)
        {
            var friendship = player.Friends[friend.TalsavikId];
            var json = new Dictionary<string, object>
            {
                { "relationship", new Dictionary<string, object>
                    {
                        { "friend", UserJson(friend) }, { "favourite", friendship.Favourite }, { "banned", false },
                        { "lastUpdate", friendship.Since }, { "authType", friend.FacebookToken != null ? "Facebook" : "Talsavik" }
                    }
                },
                { "videoGame", new Dictionary<string, object> { { "id", 1 } } },
                { "videoGameType", new Dictionary<string, object> { { "id", 1 }, { "uid", Data.Zone } } },
                { "lastLogin", friend.LastLogin }
            };
            if (users.Any(u => u.Account == friend))
                json["server"] = new Dictionary<string, object> { { "id", ServerId } };
            return json;
        }

        private static object FriendRequestJson(Account recipient, Account requester, long time) => new Dictionary<string, object>
        {
            { "user", UserJson(recipient) }, { "friend", UserJson(requester) }, { "lastUpdate", time }
        };

        private static object UserJson(Account account) => new Dictionary<string, object>
        {
            { "id", account.TalsavikId }, { "nickname", account.Nickname }, { "realName", account.Nickname }, { "locale", account.Country.ToLowerInvariant() }
        };

        private void SendFriendsList(User user)
        {
            var rows = new SFSArray();
            foreach (var friend in user.Account.Friends.Keys.Where(id => !user.Account.BannedFriends.ContainsKey(id)).Select(AccountOf))
                rows.AddSFSArray(FriendRow(friend));
            var list = new SFSObject();
            list.PutSFSArray("f", rows);
            SendExtension(user, "lobby.listfriends", list);
        }

        // lobby.listfriends (and ranking) rows: 0 id, 1 nickname, 2 SFS id, 3 country, 4 online, 5 avatar, 6 coins, 7 credits,
        // 8 level, 9 real name, 10 server, 11 room {g (game room), n} or null, 12 platform id, 13 week points, 14 points.
        private SFSArray FriendRow(Account friend)
        {
            var online = users.FirstOrDefault(u => u.Account == friend);
            var row = new SFSArray();
            row.AddLong(friend.TalsavikId);
            row.AddUtfString(friend.Nickname);
            row.AddInt(online?.Id ?? -1);
            row.AddUtfString(friend.Country);
            row.AddBool(online != null);
            row.AddUtfString("");
            row.AddLong(friend.Coins);
            row.AddInt(friend.Credits);
            row.AddInt(friend.Level);
            row.AddUtfString(friend.Nickname);
            row.AddShort(online != null ? ServerId : (short)-1);
            if (online?.Room == null)
                row.AddNull();
            else
            {
                var room = new SFSObject();
                room.PutBool("g", online.Room.IsGame);
                room.PutUtfString("n", online.Room.Name);
                row.AddSFSObject(room);
            }
            row.AddLong(0);
            row.AddLong(friend.WeekPoints);
            row.AddLong(friend.Points);
            return row;
        }

        // friend.online / friend.offline to the player's friends that are connected.
        private void TellFriends(User user, bool online)
        {
            var parameters = new SFSObject();
            parameters.PutLong("idUser", user.Account.TalsavikId);
            foreach (var friend in FriendsOnline(user))
                SendExtension(friend, online ? "friend.online" : "friend.offline", parameters);
        }

        // The player came, went or changed room: the connected friends get their lists again, with the player's room.
        private void SendFriendsListToFriends(User user)
        {
            foreach (var friend in FriendsOnline(user))
                SendFriendsList(friend);
        }

        private IEnumerable<User> FriendsOnline(User user) => users.Where(u => u != user && u.Account.Friends.ContainsKey(user.Account.TalsavikId));
    }
}
