// Stand-in for the SmartFoxServer 2X client API: the lag monitor, pinging the server every interval; each answer raises PING_PONG.
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using Sfs2X.Entities.Data;

namespace Sfs2X.Util
{
    public class LagMonitor
    {
        private readonly Queue<int> values = new Queue<int>();
        private readonly int queueSize;
        private readonly Timer timer;
        private readonly Stopwatch sent = new Stopwatch();

        internal LagMonitor(SmartFox smartFox, int interval, int queueSize)
        {
            this.queueSize = queueSize;
            var ping = SFSObject.NewInstance();
            ping.PutUtfString("c", "ping");
            timer = new Timer(_ =>
            {
                sent.Restart();
                smartFox.Write(ping);
            }, null, interval * 1000, interval * 1000);
            IsRunning = true;
        }

        public bool IsRunning { get; private set; }

        public void Stop()
        {
            IsRunning = false;
            timer.Dispose();
        }

        // Records the round trip of the last ping and answers the average lag in milliseconds.
        internal int OnPong()
        {
            if (values.Count == queueSize)
                values.Dequeue();
            values.Enqueue((int)sent.ElapsedMilliseconds);
            return (int)values.Average();
        }
    }

    public class SocketClient
    {
        // Automatic reconnection is not part of this client: a lost connection is reported at once.
        public bool IsReconnecting => false;
        public int ReconnectionSeconds => 0;
        public void StopReconnection()
        {
        }
    }
}
