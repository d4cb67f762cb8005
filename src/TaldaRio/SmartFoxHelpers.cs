using System.Collections;
using Sfs2X.Core;

namespace TaldaRio
{
    public static class SmartFoxHelpers
    {
        /// <summary>
        /// An event made by the client, to be queued as a ServerCommand like the ones SmartFox sends.
        /// </summary>
        public static BaseEvent CreateBaseEvent(string type, Hashtable parameters)
        {
            return new BaseEvent(type, parameters);
        }
    }
}
