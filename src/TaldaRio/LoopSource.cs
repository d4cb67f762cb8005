using UnityEngine;

namespace TaldaRio {
    /// <summary>
    /// A looping shout and the bank it came from, so the loop stops when the bank goes.
    /// </summary>
    public class LoopSource {
        public readonly ShouterBank Owner;
        public readonly AudioSource Audio;

        public LoopSource (ShouterBank owner, AudioSource audio) {
            Owner = owner;
            Audio = audio;
        }
    }
}
