/*
 * Plays music and sound effects on AudioSource components added to this singleton's GameObject.
 * The two switches are stored in Prefs and default to on. Each one-shot sound gets its own source,
 * which is destroyed after the clip's length. Background music uses a single looping source,
 * tracked in backgroundSource. PlayFade starts the Fade coroutine, and the fades map stores a
 * token for the latest fade on each source, so a newer fade on the same source makes an older one
 * stop.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace TaldaRio {
    /// <summary>
    /// The game's audio: the music and sound switches of the options, background music, one-shot sounds and volume fades.
    /// Sounds are Resources under Sounds/ (Sounds/&lt;locale&gt;/ first), in the game's folder or the common one.
    /// </summary>
    public class AudioManager : PersistentSingleton<AudioManager, ReuseGameObject> {
        public const string MUSIC_ENABLED_PREF = "audio.music";
        public const string SFX_ENABLED_PREF = "audio.sfx";

        public enum SoundClass {
            Music,
            Sfx
        }

        private AudioSource backgroundSource;
        /// <summary>
        /// The value is only a token used for identity, and only the coroutine whose token is still
        /// stored goes on changing the volume.
        /// </summary>
        private readonly Dictionary<AudioSource, object> fades = new Dictionary<AudioSource, object> ();

        public bool IsMusicEnabled () {
            return Prefs.Get (MUSIC_ENABLED_PREF, true);
        }

        public bool IsSfxEnabled () {
            return Prefs.Get (SFX_ENABLED_PREF, true);
        }

        /// <summary>
        /// The localized path is tried before the plain one. For example, name "Click" with locale
        /// "fr" tries "Sounds/fr/Click" and then "Sounds/Click".
        /// </summary>
        public static AudioClip LoadClip (string name, bool fromGame) {
            string localized = string.Format ("Sounds/{0}/{1}", Locales.Instance.LocaleCode, name);
            string plain = "Sounds/" + name;
            if (fromGame) {
                return (Redirector.LoadResourceGame (localized) ?? Redirector.LoadResourceGame (plain)) as AudioClip;
            }
            return (Redirector.LoadResource (localized) ?? Redirector.LoadResource (plain)) as AudioClip;
        }

        public void PlaySound (string name, bool fromGame = false) {
            // When sound effects are off, nothing is loaded or played.
            if (!IsSfxEnabled ()) {
                return;
            }
            AudioClip clip = LoadClip (name, fromGame);
            if (clip == null) {
                PSLog.D (CommonLogCategories.Shouter).Invoke (PSLog.Format ("No sound {0}", name));
                return;
            }
            // A fresh source for each call lets sounds overlap, and the delayed Destroy removes
            // the component once the clip's length has passed.
            AudioSource source = gameObject.AddComponent<AudioSource> ();
            source.clip = clip;
            source.Play ();
            Destroy (source, clip.length);
        }

        public bool IsBackgroundPlaying () {
            return backgroundSource != null && backgroundSource.isPlaying;
        }

        public void PlayBackgroundMusic (string resourcePath, float volume) {
            var clip = Redirector.LoadResource (resourcePath) as AudioClip;
            if (clip == null) {
                PSLog.D (CommonLogCategories.Shouter).Invoke (PSLog.Format ("No background music {0}", resourcePath));
                return;
            }
            // If the same clip is already playing, its volume is faded from the current value to
            // the new one over one second, without restarting the clip.
            if (IsBackgroundPlaying () && backgroundSource.clip == clip) {
                PlayFade (backgroundSource, backgroundSource.volume, volume, 1f, false, false, SoundClass.Music);
                return;
            }

            // Any other background source is faded out and destroyed by StopBackgroundMusic before
            // the new one is created.
            StopBackgroundMusic ();
            backgroundSource = gameObject.AddComponent<AudioSource> ();
            backgroundSource.clip = clip;
            backgroundSource.loop = true;
            // PlayFade can only refuse here because music is disabled, since source and clip are
            // set. The looping source then still plays, at volume 0.
            if (!PlayFade (backgroundSource, 0f, volume, 1f, false, false, SoundClass.Music)) {
                backgroundSource.volume = 0f;
                backgroundSource.Play ();
            }
        }

        public void StopBackgroundMusic () {
            // The music fades out over 0.25 s and its source is then stopped and destroyed. If the
            // fade is refused, the source is destroyed at once. In both cases backgroundSource is
            // cleared, so a source that is still fading out no longer counts as background music.
            if (backgroundSource != null && !PlayFade (backgroundSource, backgroundSource.volume, 0f, 0.25f, true, true, SoundClass.Music)) {
                Destroy (backgroundSource);
            }
            backgroundSource = null;
        }

        /// <summary>
        /// Fades source from fromVolume to toVolume, then stops or destroys it if asked. False if no fade started (no source
        /// or clip, or that class of sound is off): the caller then stops or destroys the source itself.
        /// </summary>
        public bool PlayFade (AudioSource source, float fromVolume, float toVolume, float seconds, bool stopAtEnd, bool destroyAtEnd, SoundClass soundClass) {
            // No fade starts without a source or clip, or when the switch for that class of sound
            // is off.
            if (source == null || source.clip == null || !(soundClass == SoundClass.Music ? IsMusicEnabled () : IsSfxEnabled ())) {
                return false;
            }
            var fade = new object ();
            // Overwriting the token stops any earlier fade on this source at its next step.
            fades[source] = fade;
            StartCoroutine (Fade (source, fade, fromVolume, toVolume, seconds, stopAtEnd, destroyAtEnd));
            return true;
        }

        private IEnumerator Fade (AudioSource source, object fade, float fromVolume, float toVolume, float seconds, bool stopAtEnd, bool destroyAtEnd) {
            source.volume = fromVolume;
            // A stopped source is started, so a fade can also begin playback.
            if (!source.isPlaying) {
                source.Play ();
            }
            // Unscaled time keeps fades running while Time.timeScale is 0. For example, fading
            // from 0 to 0.8 over 1 s gives a volume of 0.4 at 0.5 s. With seconds at 0 the loop is
            // skipped and toVolume is set directly.
            for (float time = 0f; time < seconds; time += Time.unscaledDeltaTime) {
                // The fade stops if the source has been destroyed or a newer fade has replaced its
                // token.
                if (source == null || fades[source] != fade) {
                    yield break;
                }
                source.volume = Mathf.Lerp (fromVolume, toVolume, time / seconds);
                yield return null;
            }
            if (source == null || fades[source] != fade) {
                yield break;
            }
            // Only the fade that runs to completion removes its entry, so a newer fade's token is
            // never removed by an older one.
            fades.Remove (source);
            source.volume = toVolume;
            if (stopAtEnd) {
                source.Stop ();
            }
            if (destroyAtEnd) {
                Destroy (source);
            }
        }
    }
}
