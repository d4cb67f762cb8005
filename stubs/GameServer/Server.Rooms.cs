// Stand-in for the game's servers: rooms (play now, create, join, invite, leave, repeat) and the waiting room.
using System.Linq;
using System.Threading;
using Sfs2X.Entities.Data;

namespace GameServer
{
    public partial class Server
    {
        // PopupSystem.ErrorMessage.<id>: 1 the game is not available (gone, full or started), 2 not enough coins.
        private const int ErrorRoomNotAvailable = 1;

        internal class RoomSettings
        {
            public int NumUsers;
            public long Bet;
            public bool Private, Pairs, Fast;
            public int Rounds = 1;
            // The tournament round the game is of, or -1.
            public int TournamentRound = -1;
            public string Lang;
            public User Owner;
            public User[] Seats;
            public Timer WaitingTimer;
            public readonly System.Collections.Generic.HashSet<User> Confirmed = new System.Collections.Generic.HashSet<User>();
        }

        private void RegisterRoomHandlers()
        {
            handlers["room.play"] = (user, p, room) => PlayNow(user, ReadSettings(user, p, false));
            handlers["room.match"] = (user, p, room) => PlayNow(user, ReadSettings(user, p, false));
            handlers["room.new"] = (user, p, room) => CreateGame(user, ReadSettings(user, p, true), p.ContainsKey("invitees") ? p.GetUtfStringArray("invitees") : new string[0]);
            handlers["room.invite"] = (user, p, room) =>
            {
                var settings = ReadSettings(user, p, true);
                var invitees = p.ContainsKey("invitees") ? p.GetUtfStringArray("invitees") : new string[0];
                settings.NumUsers = System.Math.Max(2, invitees.Length + 1);
                CreateGame(user, settings, invitees);
            };
            handlers["room.inviteresponse"] = (user, p, room) =>
            {
                var inviter = users.FirstOrDefault(u => u.Account.Nickname == p.GetUtfString("inviter"));
                if (p.GetBool("response") && inviter?.Room != null && inviter.Room.IsGame)
                    JoinGame(user, inviter.Room, "room.inviteresponse");
            };
            handlers["room.join"] = (user, p, room) => JoinGame(user, rooms.FirstOrDefault(r => r.IsGame && r.Name == p.GetUtfString("nameRoom")), "room.join");
            handlers["room.guest"] = (user, p, room) =>
            {
                var name = p.ContainsKey("nameRoom") ? p.GetUtfString("nameRoom") : p.GetUtfString("roomName");
                var target = rooms.FirstOrDefault(r => r.IsGame && r.Name == name);
                if (target == null)
                    SendError(user, "room.guest", ErrorRoomNotAvailable);
                else
                    Join(user, target);
            };
            handlers["room.lobby"] = (user, p, room) => Join(user, lobby);
            handlers["room.repeat"] = (user, p, room) =>
            {
                var previous = user.Room?.Settings;
                PlayNow(user, new RoomSettings { NumUsers = previous?.NumUsers ?? Data.Game.Players, Lang = previous?.Lang ?? "es", Rounds = previous?.Rounds ?? Data.Game.Rounds });
            };
            handlers["game.start"] = (user, p, room) =>
            {
                if (room?.Settings == null || room.Game != null || room.Settings.Owner != user)
                    return;
                room.Settings.Confirmed.Clear();
                room.Settings.Confirmed.Add(user);
                foreach (var other in room.Users.Where(u => u != user && room.SeatOf(u) >= 0))
                    SendExtension(other, "game.start", new SFSObject(), room);
                StartIfConfirmed(room);
            };
            handlers["game.confirm"] = (user, p, room) =>
            {
                if (room?.Settings == null || room.Game != null || room.Settings.Confirmed.Count == 0)
                    return;
                if (p.GetBool("confirm"))
                {
                    room.Settings.Confirmed.Add(user);
                    StartIfConfirmed(room);
                }
                else
                {
                    room.Settings.Confirmed.Clear();
                    foreach (var other in room.Users)
                        SendExtension(other, "game.startcancel", new SFSObject(), room);
                }
            };
            handlers["game.partner"] = (user, p, room) => { };
        }

        private RoomSettings ReadSettings(User user, ISFSObject p, bool created)
        {
            var lang = p.ContainsKey("lang") ? p.GetUtfString("lang") : p.ContainsKey("gameMode") ? p.GetUtfString("gameMode") : "es";
            return new RoomSettings
            {
                NumUsers = p.ContainsKey("numUsers") ? p.GetInt("numUsers") : Data.Game.Players,
                Bet = p.ContainsKey("coinsl") ? p.GetLong("coinsl") : 0,
                Private = created && p.ContainsKey("private") && p.GetBool("private"),
                Pairs = p.ContainsKey("pairs") && p.GetBool("pairs"),
                Fast = p.ContainsKey("fast") && p.GetBool("fast"),
                Rounds = p.ContainsKey("rounds") ? System.Math.Max(1, p.GetInt("rounds")) : Data.Game.Rounds,
                Lang = Data.Phrases.ContainsKey(lang) ? lang : Data.Phrases.Keys.First(),
                Owner = created ? user : null
            };
        }

        private void PlayNow(User user, RoomSettings wanted)
        {
            var room = rooms.FirstOrDefault(r => r.IsGame && r.Game == null && !r.Settings.Private && r.Settings.Lang == wanted.Lang
                && r.Settings.Pairs == wanted.Pairs && r.Settings.TournamentRound == wanted.TournamentRound && r.Settings.Seats.Contains(null));
            if (room == null)
                CreateGame(user, wanted, new string[0]);
            else
                JoinGame(user, room, "room.play");
        }

        private void CreateGame(User user, RoomSettings settings, string[] invitees)
        {
            settings.NumUsers = System.Math.Clamp(settings.NumUsers, 1, 4);
            settings.Seats = new User[settings.NumUsers];
            var room = new Room(nextRoomId++, "WOF" + nextRoomId, GameGroup, true, settings.NumUsers) { Settings = settings };
            rooms.Add(room);
            var r = new SFSObject();
            r.PutBool("pairs", settings.Pairs);
            r.PutBool("private", settings.Private);
            r.PutBool("fast", settings.Fast);
            r.PutInt("ro", settings.Rounds);
            r.PutInt("mp", 0);
            r.PutLong("bal", settings.Bet * settings.NumUsers);
            r.PutLong("bel", settings.Bet);
            r.PutInt("o", settings.Owner?.Id ?? -1);
            r.PutUtfString("lang", settings.Lang);
            r.PutUtfString("roomName", room.Name);
            room.Vars.PutSFSObject("r", r);
            room.Vars.PutInt("timeTurn", Data.Game.TurnSeconds);
            JoinGame(user, room, "room.new");
            foreach (var invitee in users.Where(u => invitees.Contains(u.Account.Nickname)))
            {
                var invite = new SFSObject();
                invite.PutUtfString("inviter", user.Account.Nickname);
                invite.PutLong("coinsl", settings.Bet);
                invite.PutInt("players", settings.NumUsers);
                invite.PutUtfString("host", "127.0.0.1");
                invite.PutInt("port", SocketPort);
                invite.PutShort("id", ServerId);
                SendExtension(invitee, "room.invite", invite);
            }
            // Players who wait too long start with whoever is seated.
            settings.WaitingTimer = new Timer(_ =>
            {
                lock (gate)
                {
                    if (rooms.Contains(room) && room.Game == null && settings.Seats.Any(seat => seat != null))
                        StartGame(room);
                }
            }, null, Data.Game.WaitingSeconds * 1000, Timeout.Infinite);
        }

        private void JoinGame(User user, Room room, string command)
        {
            if (room == null)
            {
                SendError(user, command, ErrorRoomNotAvailable);
                return;
            }
            int seat = System.Array.IndexOf(room.Settings.Seats, null);
            if (room.Game != null || seat < 0)
            {
                SendError(user, command, ErrorRoomNotAvailable);
                return;
            }
            room.Settings.Seats[seat] = user;
            Join(user, room);
            if (!room.Settings.Seats.Contains(null))
                StartGame(room);
        }

        private void StartIfConfirmed(Room room)
        {
            if (room.Users.Where(u => room.SeatOf(u) >= 0).All(room.Settings.Confirmed.Contains))
                StartGame(room);
        }

        private void StartGame(Room room)
        {
            room.Settings.WaitingTimer?.Dispose();
            room.Settings.Seats = room.Settings.Seats.Where(seat => seat != null).ToArray();
            foreach (var user in room.Users)
                foreach (var player in room.Settings.Seats)
                    SendUserVariables(user, player.Account, room);
            room.Game = new WofGame(this, room);
            room.Game.StartRound();
        }
    }
}
