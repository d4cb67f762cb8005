using System;
using UnityEngine;

namespace TaldaRio {
    /// <summary>
    /// The game's sound player (Shouter), as scenes and the GameClient see it: keyed shouts from the registered banks.
    /// </summary>
    public interface IShouter {
        AudioSource Shout (Enum shout, Action onFinished = null);
        bool ShoutMusic (Enum shout, float volume = -1f);
        void EnableMusic (bool enable);
        bool IsMusicPlaying ();
        void QueueShout (Enum shout);
        bool RegisterBank (ShouterBank bank);
        bool UnregisterBank (ShouterBank bank);
    }
}
