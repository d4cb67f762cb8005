using System;

namespace TaldaRio {
    /// <summary>
    /// What TalsavikConnection.ForceDisconnect does besides closing the connection.
    /// </summary>
    [Flags]
    public enum DisconnectionFlag {
        GoToLogin = 1,
        ClearToken = 2
    }
}
