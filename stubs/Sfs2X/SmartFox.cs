// Stand-in for the SmartFoxServer 2X client API: the SmartFox client, a real socket client of stubs/GameServer.
// Wire: one JSON line per message each way (an SFSObject in the SFSWire format), "c" naming it.
//   client -> server: login {zone, user, pass, params}, logout, ext {cmd, params, room}, subscribe/unsubscribe {group}, ping
//   server -> client: login {user, zone, data}, loginError {errorMessage, errorCode}, logout, ext {cmd, params, room},
//     roomJoin {room}, roomJoinError {errorMessage, errorCode}, userEnter {room, user}, userExit {room, user},
//     userVars {user, vars}, roomVars {room, vars}, subscribe/unsubscribe {group}, subscribeError/unsubscribeError
//     {group, errorMessage, errorCode}, admin {message}, pong
//   where a room is {id, name, groupId, isGame, maxUsers, vars, users}, a user {id, name, privilegeId, vars}, vars an
//   SFSObject of variable values (null removes a variable) and room/user in the other messages their ids.
// A reader thread queues what arrives; ProcessEvents applies it to the entities and raises the events on the caller's thread.
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Sfs2X.Core;
using Sfs2X.Entities;
using Sfs2X.Entities.Data;
using Sfs2X.Logging;
using Sfs2X.Requests;
using Sfs2X.Util;

namespace Sfs2X
{
    public class SmartFox
    {
        private readonly Dictionary<string, EventListenerDelegate> listeners = new Dictionary<string, EventListenerDelegate>();
        private readonly List<KeyValuePair<LogLevel, EventListenerDelegate>> logListeners = new List<KeyValuePair<LogLevel, EventListenerDelegate>>();
        private readonly ConcurrentQueue<Action> queue = new ConcurrentQueue<Action>();
        private readonly Dictionary<int, SFSUser> users = new Dictionary<int, SFSUser>();
        private readonly object writeLock = new object();
        private TcpClient tcp;
        private StreamWriter writer;
        private volatile bool connected;
        private volatile bool connecting;
        private volatile bool manualDisconnect;

        public string Version => "1.7.0 (stand-in)";
        public bool IsConnected => connected;
        public bool IsConnecting => connecting;
        public string CurrentIp { get; private set; }
        public int CurrentPort { get; private set; }
        public string CurrentZone { get; private set; }
        /// <summary>
        /// Always "socket" in this stub, which only connects over plain TCP; the SmartFoxServer
        /// client reports another mode, such as "http", when it connects that way.
        /// </summary>
        public string ConnectionMode => "socket";
        public bool Debug { get; set; }
        public User MySelf { get; private set; }
        public Room LastJoinedRoom { get; private set; }
        public SFSRoomManager RoomManager { get; } = new SFSRoomManager();
        public LagMonitor LagMonitor { get; private set; }
        public SocketClient SocketClient { get; } = new SocketClient();

        public void AddEventListener(string eventType, EventListenerDelegate listener)
        {
            listeners.TryGetValue(eventType, out var present);
            listeners[eventType] = present + listener;
        }

        public void RemoveAllEventListeners() => listeners.Clear();

        public void AddLogListener(LogLevel level, EventListenerDelegate listener) => logListeners.Add(new KeyValuePair<LogLevel, EventListenerDelegate>(level, listener));

        public void Connect(string host, int port)
        {
            // A second call while connected or connecting returns without logging anything here;
            // the SmartFoxServer client logs a warning before it returns.
            if (connected || connecting)
                return;
            connecting = true;
            manualDisconnect = false;
            CurrentIp = host;
            CurrentPort = port;
            Task.Run(() =>
            {
                var client = new TcpClient();
                try
                {
                    client.Connect(host, port);
                    tcp = client;
                    writer = new StreamWriter(client.GetStream(), new UTF8Encoding(false)) { AutoFlush = true };
                    connected = true;
                    connecting = false;
                    Enqueue(SFSEvent.CONNECTION, "success", true);
                    new Thread(() => Read(client)) { IsBackground = true, Name = "SmartFox reader" }.Start();
                }
                catch (Exception e)
                {
                    client.Dispose();
                    connecting = false;
                    Log(LogLevel.WARN, "Connection to " + host + ":" + port + " failed: " + e.Message);
                    Enqueue(SFSEvent.CONNECTION, "success", false, "errorMessage", e.Message);
                }
            });
        }

        public void Disconnect()
        {
            manualDisconnect = true;
            tcp?.Close();
        }

        public void KillConnection() => tcp?.Close();

        public void Send(IRequest request)
        {
            if (!connected)
            {
                Log(LogLevel.WARN, "Not connected: request not sent: " + request);
                return;
            }
            if (request is LoginRequest)
                CurrentZone = request.Message.GetUtfString("zone");
            if (Debug)
                Console.WriteLine("[SFS - DEBUG] Sending " + request);
            // No validation happens here: the request is written as built. The SmartFoxServer
            // client validates each request before sending and throws SFSValidationError when it
            // is malformed.
            Write(request.Message);
        }

        public void EnableLagMonitor(bool enabled, int interval = 5, int queueSize = 10)
        {
            LagMonitor?.Stop();
            LagMonitor = enabled ? new LagMonitor(this, interval, queueSize) : null;
        }

        public void ProcessEvents()
        {
            while (queue.TryDequeue(out var action))
                action();
        }

        internal void Write(ISFSObject message)
        {
            try
            {
                lock (writeLock)
                    writer.WriteLine(SFSWire.Write(message));
            }
            catch (Exception e) when (e is IOException || e is ObjectDisposedException)
            {
                Log(LogLevel.WARN, "Send failed: " + e.Message);
            }
        }

        private void Read(TcpClient client)
        {
            try
            {
                var reader = new StreamReader(client.GetStream(), Encoding.UTF8);
                string line;
                while ((line = reader.ReadLine()) != null)
                {
                    var message = SFSObject.NewFromJsonData(line);
                    queue.Enqueue(() => Handle(message));
                }
            }
            catch (Exception e) when (e is IOException || e is ObjectDisposedException)
            {
            }
            connected = false;
            client.Close();
            LagMonitor?.Stop();
            queue.Enqueue(() =>
            {
                Reset();
                // Only "manual" or "unknown" can be reported here; the SmartFoxServer client also
                // reports "idle", "kick" and "ban" when the server closes the connection for those
                // reasons.
                Raise(SFSEvent.CONNECTION_LOST, "reason", manualDisconnect ? "manual" : "unknown");
            });
        }

        private void Handle(ISFSObject message)
        {
            switch (message.GetUtfString("c"))
            {
                case "login":
                    CurrentZone = message.GetUtfString("zone");
                    MySelf = GetUser(message.GetSFSObject("user"));
                    Raise(SFSEvent.LOGIN, "user", MySelf, "zone", CurrentZone, "data", message.GetSFSObject("data"));
                    break;
                case "loginError":
                    Raise(SFSEvent.LOGIN_ERROR, "errorMessage", message.GetUtfString("errorMessage"), "errorCode", message.GetShort("errorCode"));
                    break;
                case "logout":
                    LagMonitor?.Stop();
                    Reset();
                    Raise(SFSEvent.LOGOUT, "zoneName", CurrentZone);
                    break;
                case "ext":
                    // The room is given here as a Room under "room", or null when the id is -1;
                    // the SmartFoxServer client gives the room's id under "sourceRoom" instead.
                    Raise(SFSEvent.EXTENSION_RESPONSE, "cmd", message.GetUtfString("cmd"), "params", message.GetSFSObject("params"),
                        "room", RoomManager.GetRoomById(message.GetInt("room")));
                    break;
                case "roomJoin":
                    var room = GetRoom(message.GetSFSObject("room"));
                    LastJoinedRoom = room;
                    Raise(SFSEvent.ROOM_JOIN, "room", room);
                    break;
                case "roomJoinError":
                    Raise(SFSEvent.ROOM_JOIN_ERROR, "errorMessage", message.GetUtfString("errorMessage"), "errorCode", message.GetShort("errorCode"));
                    break;
                case "userEnter":
                    var entered = (SFSRoom)RoomManager.GetRoomById(message.GetInt("room"));
                    var user = GetUser(message.GetSFSObject("user"));
                    entered?.AddUser(user);
                    Raise(SFSEvent.USER_ENTER_ROOM, "user", user, "room", entered);
                    break;
                case "userExit":
                    var left = (SFSRoom)RoomManager.GetRoomById(message.GetInt("room"));
                    users.TryGetValue(message.GetInt("user"), out var leaving);
                    left?.RemoveUser(message.GetInt("user"));
                    if (leaving != null && leaving.IsItMe && left != null)
                    {
                        RoomManager.RemoveRoom(left.Id);
                        if (LastJoinedRoom == left)
                            LastJoinedRoom = null;
                    }
                    Raise(SFSEvent.USER_EXIT_ROOM, "user", leaving, "room", left);
                    break;
                case "userVars":
                    if (users.TryGetValue(message.GetInt("user"), out var changedUser))
                        Raise(SFSEvent.USER_VARIABLES_UPDATE, "user", changedUser, "changedVars", new ArrayList(changedUser.SetVariables(message.GetSFSObject("vars"))));
                    break;
                case "roomVars":
                    if (RoomManager.GetRoomById(message.GetInt("room")) is SFSRoom changedRoom)
                        Raise(SFSEvent.ROOM_VARIABLES_UPDATE, "room", changedRoom, "changedVars", new ArrayList(changedRoom.SetVariables(message.GetSFSObject("vars"))));
                    break;
                case "subscribe":
                    RoomManager.AddGroup(message.GetUtfString("group"));
                    // Only "groupId" is passed here; the SmartFoxServer client also passes
                    // "newRooms", the list of rooms in the newly subscribed group.
                    Raise(SFSEvent.ROOM_GROUP_SUBSCRIBE, "groupId", message.GetUtfString("group"));
                    break;
                case "unsubscribe":
                    RoomManager.RemoveGroup(message.GetUtfString("group"));
                    Raise(SFSEvent.ROOM_GROUP_UNSUBSCRIBE, "groupId", message.GetUtfString("group"));
                    break;
                case "subscribeError":
                    Raise(SFSEvent.ROOM_GROUP_SUBSCRIBE_ERROR, "errorMessage", message.GetUtfString("errorMessage"), "errorCode", message.GetShort("errorCode"));
                    break;
                case "unsubscribeError":
                    Raise(SFSEvent.ROOM_GROUP_UNSUBSCRIBE_ERROR, "errorMessage", message.GetUtfString("errorMessage"), "errorCode", message.GetShort("errorCode"));
                    break;
                case "admin":
                    // The sender is always null here and no "data" is passed; the SmartFoxServer
                    // client passes the user who sent the admin message as "sender".
                    Raise(SFSEvent.ADMIN_MESSAGE, "message", message.GetUtfString("message"), "sender", null);
                    break;
                case "pong":
                    if (LagMonitor != null && LagMonitor.IsRunning)
                        Raise(SFSEvent.PING_PONG, "lagValue", LagMonitor.OnPong());
                    break;
            }
        }

        private SFSUser GetUser(ISFSObject description)
        {
            int id = description.GetInt("id");
            if (!users.TryGetValue(id, out var user))
                users[id] = user = new SFSUser(id, description.GetUtfString("name"), MySelf == null || MySelf.Id == id);
            user.PrivilegeId = description.GetShort("privilegeId");
            user.SetVariables(description.GetSFSObject("vars"));
            return user;
        }

        private SFSRoom GetRoom(ISFSObject description)
        {
            var room = new SFSRoom(description.GetInt("id"), description.GetUtfString("name"), description.GetUtfString("groupId"),
                description.GetBool("isGame"), description.GetInt("maxUsers"));
            room.SetVariables(description.GetSFSObject("vars"));
            foreach (ISFSObject user in description.GetSFSArray("users"))
                room.AddUser(GetUser(user));
            RoomManager.AddRoom(room);
            return room;
        }

        private void Reset()
        {
            MySelf = null;
            LastJoinedRoom = null;
            users.Clear();
            RoomManager.Clear();
        }

        private void Log(LogLevel level, string message)
        {
            queue.Enqueue(() =>
            {
                foreach (var listener in logListeners)
                    if (level >= listener.Key)
                        listener.Value(new BaseEvent(level.ToString(), new Hashtable { { "message", message } }));
            });
        }

        private void Enqueue(string type, params object[] keysAndValues) => queue.Enqueue(() => Raise(type, keysAndValues));

        private void Raise(string type, params object[] keysAndValues)
        {
            var args = new Hashtable();
            for (int i = 0; i < keysAndValues.Length; i += 2)
                args[keysAndValues[i]] = keysAndValues[i + 1];
            if (Debug)
                Console.WriteLine("[SFS - DEBUG] Dispatching " + type + string.Concat(keysAndValues.Select((value, i) => (i % 2 == 0 ? ", " : ": ") + value)));
            if (listeners.TryGetValue(type, out var listener) && listener != null)
                listener(new SFSEvent(type, args));
        }
    }
}
