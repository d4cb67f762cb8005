namespace TaldaRio {
    /// <summary>
    /// Where the game's SmartFox server is: host, port and zone.
    /// </summary>
    public class TalsavikConfiguration {
        public string Host { get; private set; }
        public int Port { get; private set; }
        public string Zone { get; private set; }

        public TalsavikConfiguration (string host, int port, string zone) {
            Host = host;
            Port = port;
            Zone = zone;
        }

        /// <summary>
        /// The game host's answer to a maintenance status request: it is there whenever the host answered.
        /// </summary>
        public struct Maintenance {
        }
    }
}
