// Stand-in for the game's servers: a plain, in-memory replacement of the SmartFoxServer 2X zone and the maker's HTTP API,
// listening on 127.0.0.1 only. The socket speaks the JSON-lines wire of stubs/Sfs2X (SmartFox.cs, SFSWire.cs);
// HttpApi.cs lists the HTTP endpoints. Extension handlers are registered by name in the Handlers table (Server.*.cs).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Sfs2X.Entities.Data;
using Sfs2X.Util;

namespace GameServer
{
    public partial class Server
    {
        // SmartFox login error codes, as ConnectionUI.NotifySFSLoginError reads them.
        private const short ErrorOldVersion = 0, ErrorBadZone = 1, ErrorBadUserName = 2, ErrorBadPassword = 3, ErrorBanned = 4,
            ErrorAlreadyLogged = 6, ErrorServerFull = 7;
        private const short AdminPrivilege = 3, ServerId = 1;
        private const string LobbyGroup = "lobby", GameGroup = "games";

        private readonly object gate = new object();
        private readonly Dictionary<string, Action<User, ISFSObject, Room>> handlers = new Dictionary<string, Action<User, ISFSObject, Room>>();
        private readonly List<User> users = new List<User>();
        private readonly List<Room> rooms = new List<Room>();
        private readonly Random random = new Random();
        private TcpListener listener;
        private HttpListener http;
        private int nextUserId = 1, nextRoomId = 1;
        private Room lobby;

        public Server(string dataFile)
        {
            Data = GameData.Load(dataFile);
            foreach (var pair in Data.Friendships)
                Befriend(AccountOf(pair[0]), AccountOf(pair[1]));
            RegisterLobbyHandlers();
            RegisterAchievementHandlers();
            RegisterTournamentHandlers();
            RegisterRoomHandlers();
            RegisterWheelHandlers();
            RegisterStoreHandlers();
        }

        public GameData Data { get; }
        public int SocketPort { get; private set; }
        public int HttpPort { get; private set; }

        /// <summary>Starts both sides on 127.0.0.1; a port of 0 picks a free one (read it back from SocketPort/HttpPort).</summary>
        public void Start(int socketPort, int httpPort)
        {
            lobby = new Room(nextRoomId++, "Lobby", LobbyGroup, false, Data.MaxUsers);
            rooms.Add(lobby);
            listener = new TcpListener(IPAddress.Loopback, socketPort);
            listener.Start();
            SocketPort = ((IPEndPoint)listener.LocalEndpoint).Port;
            // Variable s: the servers a player can move to, [name, host, port, id]; this one only.
            var server = new SFSArray();
            server.AddUtfString(lobby.Name);
            server.AddUtfString("127.0.0.1");
            server.AddInt(SocketPort);
            server.AddShort(ServerId);
            var servers = new SFSArray();
            servers.AddSFSArray(server);
            lobby.Vars.PutSFSArray("s", servers);
            StartHttp(httpPort);
            new Thread(Accept) { IsBackground = true, Name = "GameServer accept" }.Start();
        }

        public void Stop()
        {
            listener?.Stop();
            http?.Close();
            lock (gate)
            {
                foreach (var user in users.ToList())
                    user.Session.Close();
                foreach (var room in rooms)
                    room.Game?.Dispose();
            }
        }

        private void Accept()
        {
            try
            {
                while (true)
                {
                    var client = listener.AcceptTcpClient();
                    new Thread(() => Serve(new Session(client))) { IsBackground = true, Name = "GameServer session" }.Start();
                }
            }
            catch (Exception e) when (e is SocketException || e is ObjectDisposedException || e is InvalidOperationException)
            {
            }
        }

        private void Serve(Session session)
        {
            try
            {
                string line;
                while ((line = session.Reader.ReadLine()) != null)
                {
                    var message = SFSObject.NewFromJsonData(line);
                    lock (gate)
                        Handle(session, message);
                }
            }
            catch (Exception e) when (e is IOException || e is ObjectDisposedException)
            {
            }
            session.Close();
            lock (gate)
            {
                if (session.User != null)
                    Logout(session.User);
            }
        }

        private void Handle(Session session, ISFSObject message)
        {
            var user = session.User;
            switch (message.GetUtfString("c"))
            {
                case "login":
                    Login(session, message);
                    break;
                case "logout":
                    if (user != null)
                    {
                        Logout(user);
                        session.Send(Message("logout"));
                    }
                    break;
                case "ping":
                    session.Send(Message("pong"));
                    break;
                case "subscribe":
                case "unsubscribe":
                    var group = message.GetUtfString("group");
                    if (user == null)
                        session.Send(Message(message.GetUtfString("c") + "Error", "group", group, "errorMessage", "Not logged in", "errorCode", (short)9));
                    else
                    {
                        if (message.GetUtfString("c") == "subscribe")
                            session.Groups.Add(group);
                        else
                            session.Groups.Remove(group);
                        session.Send(Message(message.GetUtfString("c"), "group", group));
                    }
                    break;
                case "ext":
                    var command = message.GetUtfString("cmd");
                    var room = rooms.FirstOrDefault(r => r.Id == message.GetInt("room"));
                    if (user == null)
                        Console.WriteLine("GameServer: {0} before login ignored", command);
                    else if (handlers.TryGetValue(command, out var handler))
                        handler(user, message.GetSFSObject("params"), room);
                    else
                        Console.WriteLine("GameServer: no handler for {0}", command);
                    break;
            }
        }

        private void Login(Session session, ISFSObject message)
        {
            var parameters = message.GetSFSObject("params");
            var account = Data.Users.FirstOrDefault(a => a.Username == message.GetUtfString("user"));
            short error = -1;
            if (message.GetUtfString("zone") != Data.Zone)
                error = ErrorBadZone;
            else if (parameters.ContainsKey("deviceGameVersion") && parameters.GetInt("deviceGameVersion") < Data.MinGameVersion)
                error = ErrorOldVersion;
            else if (account == null)
                error = ErrorBadUserName;
            else if (account.Password != message.GetUtfString("pass"))
                error = ErrorBadPassword;
            else if (account.Banned)
                error = ErrorBanned;
            else if (users.Any(u => u.Account == account))
                error = ErrorAlreadyLogged;
            else if (users.Count >= Data.MaxUsers)
                error = ErrorServerFull;
            if (error >= 0)
            {
                session.Send(Message("loginError", "errorMessage", "Login refused (" + error + ")", "errorCode", error));
                return;
            }

            var user = new User(nextUserId++, account, session, parameters.ContainsKey("environment") ? parameters.GetUtfString("environment") : "");
            session.User = user;
            users.Add(user);
            var data = new SFSObject();
            data.PutIntArray("ro", new[] { 1, 3, 1, 500 });
            data.PutInt("mc", 0);
            data.PutIntArray("rls", new[] { 1, 1 });
            data.PutBool("valid", account.Validated);
            if (account.New)
                data.PutInt("new", (int)account.Coins);
            account.New = false;
            session.Send(Message("login", "user", Describe(user, false), "zone", Data.Zone, "data", data));
            Join(user, lobby);
            var vars = UserVariables(user);
            session.Send(Message("userVars", "user", user.Id, "vars", vars));
            SendUserVariables(user, account, null);
            account.LastLogin = Now;
            SendFriendsList(user);
            TellFriends(user, true);
        }

        private void Logout(User user)
        {
            if (user.Room != null && user.Room != lobby)
                Leave(user, user.Room);
            lobby.Users.Remove(user);
            users.Remove(user);
            user.Session.User = null;
            TellFriends(user, false);
            SendFriendsListToFriends(user);
        }

        // ----- rooms -----

        private void Join(User user, Room room)
        {
            if (user.Room != null)
                Leave(user, user.Room);
            user.Room = room;
            // Capacity (MaxUsers) is never checked here, unlike SmartFoxServer 2X, which refuses
            // to let a user join a full room.
            room.Users.Add(user);
            user.Session.Send(Message("roomJoin", "room", Describe(room, user)));
            SendFriendsListToFriends(user);
            if (room.Game != null)
            {
                // Joined a running game: the client starts it from the present status.
                var playerStatus = new SFSObject();
                playerStatus.PutBool("ls", true);
                SendExtension(user, "playerStatus", playerStatus, room);
            }
            if (room.IsGame)
            {
                foreach (var other in room.Users.Where(u => u != user))
                    other.Session.Send(Message("userEnter", "room", room.Id, "user", Describe(user, true)));
                foreach (var other in room.Users)
                {
                    SendUserVariables(user, other.Account, room);
                    if (other != user)
                        SendUserVariables(other, user.Account, room);
                }
            }
        }

        private void Leave(User user, Room room)
        {
            room.Users.Remove(user);
            user.Room = null;
            if (!room.IsGame)
                return;
            if (room.Game == null && room.SeatOf(user) >= 0)
                room.Settings.Seats[room.SeatOf(user)] = null;
            user.Session.Send(Message("userExit", "room", room.Id, "user", user.Id));
            foreach (var other in room.Users)
                other.Session.Send(Message("userExit", "room", room.Id, "user", user.Id));
            room.Game?.OnPlayerLeft(user);
            if (room.Users.Count == 0)
            {
                room.Game?.Dispose();
                rooms.Remove(room);
            }
        }

        private void SetRoomVariables(Room room, SFSObject vars)
        {
            foreach (var key in vars.GetKeys())
                room.Vars.Put(key, vars.GetData(key));
            foreach (var user in room.Users)
                user.Session.Send(Message("roomVars", "room", room.Id, "vars", vars));
        }

        private SFSObject Describe(Room room, User viewer)
        {
            var users = new SFSArray();
            foreach (var user in room.IsGame ? room.Users : new List<User> { viewer })
                users.AddSFSObject(Describe(user, true));
            var description = new SFSObject();
            description.PutInt("id", room.Id);
            description.PutUtfString("name", room.Name);
            description.PutUtfString("groupId", room.GroupId);
            description.PutBool("isGame", room.IsGame);
            description.PutInt("maxUsers", room.MaxUsers);
            description.PutSFSObject("vars", room.Vars);
            description.PutSFSArray("users", users);
            return description;
        }

        private SFSObject Describe(User user, bool withVariables)
        {
            var description = new SFSObject();
            description.PutInt("id", user.Id);
            description.PutUtfString("name", user.Account.Nickname);
            description.PutShort("privilegeId", user.Account.Admin ? AdminPrivilege : (short)0);
            description.PutSFSObject("vars", withVariables ? UserVariables(user) : new SFSObject());
            return description;
        }

        // User variables uc (connection data), up (profile) and ben (benefits).
        private SFSObject UserVariables(User user)
        {
            var connection = new SFSArray();
            connection.AddLong(0);
            connection.AddUtfString("");
            connection.AddByte(1);
            connection.AddLong(user.Account.TalsavikId);
            connection.AddUtfString(user.Environment);
            connection.AddUtfString(user.Environment);
            var profile = new SFSObject();
            profile.PutInt("lv", user.Account.Level);
            var vars = new SFSObject();
            vars.PutSFSArray("uc", connection);
            vars.PutSFSObject("up", profile);
            vars.PutSFSArray("ben", new SFSArray());
            return vars;
        }

        // The user variable up again, after the account's level changed, to those in the user's room (the user among them).
        internal void SendLevel(User user)
        {
            var vars = new SFSObject();
            vars.PutSFSObject("up", UserVariables(user).GetSFSObject("up"));
            foreach (var receiver in user.Room.Users)
                receiver.Session.Send(Message("userVars", "user", user.Id, "vars", vars));
        }

        // lobby.userVariables (or lobby.profile) of an account, with seat data when the receiver shares a game room with it.
        private void SendUserVariables(User receiver, Account account, Room room, string economicLogType = null, string command = "lobby.userVariables")
        {
            var player = users.FirstOrDefault(u => u.Account == account);
            var level = account.Level;
            var vars = new SFSObject();
            vars.PutLong("version", ++account.Version);
            if (economicLogType != null)
                vars.PutUtfString("elt", economicLogType);
            if (room != null && room.IsGame && player != null && room.Users.Contains(player))
                vars.PutUtfString("z", room.SeatOf(player).ToString());
            vars.PutLong("id", account.TalsavikId);
            vars.PutInt("i", player?.Id ?? -1);
            vars.PutUtfString("realName", account.Nickname);
            vars.PutUtfString("co", account.Country);
            vars.PutByte("dt", 1);
            vars.PutInt("cr", account.Credits);
            vars.PutLong("cl", account.Coins);
            vars.PutLong("maxCoins", account.MaxCoins);
            vars.PutLongArray("p", new[] { account.Points, level, account.Points % GameData.PointsPerLevel * 100 / GameData.PointsPerLevel, account.WeekPoints });
            vars.PutLong("lpm", level * GameData.PointsPerLevel);
            vars.PutIntArray("a", new[] { Achieved(account).Count, Achievements().Count });
            vars.PutIntArray("g", new[] { account.GamesPlayed, account.GamesWon });
            vars.PutIntArray("status", new[] { (int)account.Points, 1, (int)(level * GameData.PointsPerLevel) });
            vars.PutIntArray("loyalty", Loyalty(account));
            SendExtension(receiver, command, vars, room);
        }

        // [loyalty points, loyalty range (from 1), the range's end] in the data file's loyalty ranges.
        private int[] Loyalty(Account account)
        {
            var ranges = Data.Ranges.GetProperty("loyalty").EnumerateArray().ToList();
            int range = Math.Max(0, ranges.FindLastIndex(r => r.GetProperty("min").GetInt32() <= account.Loyalty));
            return new[] { account.Loyalty, range + 1, ranges[range].GetProperty("max").GetInt32() };
        }

        // Sends the player's own economy after a change.
        private void SendOwnVariables(User user, string economicLogType = null) => SendUserVariables(user, user.Account, user.Room, economicLogType);

        private void SendExtension(User user, string command, ISFSObject parameters, Room room = null) =>
            user.Session.Send(Message("ext", "cmd", command, "params", parameters, "room", room?.Id ?? -1));

        private void SendError(User user, string command, int idMessage)
        {
            var parameters = new SFSObject();
            parameters.PutBool("error", true);
            parameters.PutInt("idMessage", idMessage);
            SendExtension(user, command, parameters);
        }

        private static SFSObject Message(string name, params object[] keysAndValues)
        {
            var message = new SFSObject();
            message.PutUtfString("c", name);
            for (int i = 0; i < keysAndValues.Length; i += 2)
            {
                var key = (string)keysAndValues[i];
                switch (keysAndValues[i + 1])
                {
                    case string value: message.PutUtfString(key, value); break;
                    case int value: message.PutInt(key, value); break;
                    case short value: message.PutShort(key, value); break;
                    case ISFSObject value: message.PutSFSObject(key, value); break;
                }
            }
            return message;
        }

        internal static long Now => DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();

        internal class Session
        {
            private readonly TcpClient client;
            private readonly StreamWriter writer;

            public Session(TcpClient client)
            {
                this.client = client;
                Reader = new StreamReader(client.GetStream(), Encoding.UTF8);
                writer = new StreamWriter(client.GetStream(), new UTF8Encoding(false)) { AutoFlush = true };
            }

            public StreamReader Reader { get; }
            public User User { get; set; }
            public HashSet<string> Groups { get; } = new HashSet<string>();

            public void Send(ISFSObject message)
            {
                try
                {
                    lock (writer)
                        writer.WriteLine(SFSWire.Write(message));
                }
                catch (Exception e) when (e is IOException || e is ObjectDisposedException)
                {
                }
            }

            public void Close() => client.Close();
        }

        internal class User
        {
            public User(int id, Account account, Session session, string environment)
            {
                Id = id;
                Account = account;
                Session = session;
                Environment = environment;
            }

            public int Id { get; }
            public Account Account { get; }
            public Session Session { get; }
            public string Environment { get; }
            public Room Room { get; set; }
        }

        internal class Room : Sfs2X.Entities.SFSRoom
        {
            public Room(int id, string name, string groupId, bool isGame, int maxUsers) : base(id, name, groupId, isGame, maxUsers)
            {
            }

            public SFSObject Vars { get; } = new SFSObject();
            public List<User> Users { get; } = new List<User>();
            public RoomSettings Settings { get; set; }
            public WofGame Game { get; set; }

            public int SeatOf(User user) => Settings == null ? -1 : Array.IndexOf(Settings.Seats, user);
        }
    }
}
