using Sfs2X.Core;

namespace TaldaRio
{
    /// <summary>
    /// A SmartFox event or extension response queued by the GameClient for its listeners, by name.
    /// </summary>
    public class ServerCommand
    {
        public string Name { get; private set; }
        public BaseEvent SmartFoxEvent { get; private set; }

        /// <summary>
        /// Client time (ms) when the command arrived.
        /// </summary>
        public long ReceivedTime { get; private set; }

        public ServerCommand(string name, BaseEvent smartFoxEvent)
        {
            Name = name;
            SmartFoxEvent = smartFoxEvent;
            ReceivedTime = TimeUtils.CurrentTimeMillis();
        }

        public override string ToString()
        {
            return Name;
        }
    }
}
