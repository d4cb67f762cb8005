namespace TaldaRio {
    /// <summary>
    /// A lobby server (room group) the player can move to, from the lobby room variable "s" or lobby.changeServer.
    /// </summary>
    public class HostItem {
        public readonly string RoomName;
        public readonly string Host;
        public readonly int Port;

        public HostItem (string roomName, string host, int port, short id) {
            RoomName = roomName;
            Host = host;
            Port = port;
        }

        public bool IsCurrentHost () {
            GameClient client = GameClient.Instance;
            return client != null && client.Port == Port && string.Equals (client.Host, Host, System.StringComparison.OrdinalIgnoreCase);
        }
    }
}
