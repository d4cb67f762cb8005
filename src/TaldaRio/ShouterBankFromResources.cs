using System;
using UnityEngine;
using TaldaRio.Extensions;

namespace TaldaRio {
    /// <summary>
    /// A bank of clips from Resources (Sounds/), in the game's folder or the common one.
    /// </summary>
    public abstract class ShouterBankFromResources : ShouterBank {
        protected override bool InitBank () {
            return true;
        }

        protected abstract bool IsGameBank ();

        protected void AddToBank (Enum key, AudioClip clip, float? volume = null) {
            AddClip (key.Name (true), clip, volume ?? 1f);
        }

        /// <summary>
        /// The clip of that name for the player's language, else the plain one.
        /// </summary>
        protected AudioClip Ls (string name) {
            return AudioManager.LoadClip (name, IsGameBank ());
        }
    }
}
