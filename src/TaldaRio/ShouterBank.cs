/*
 * Subclasses fill the bank in InitBank through AddClip, which files clips under lower-cased keys,
 * so every lookup ignores case. Init succeeds only when the owner is a MonoBehaviour, because
 * sources are added to its GameObject and the finishing coroutine runs on it. Shout plays once and
 * removes its source after the clip's length. ShoutLoop and LoadShout leave the source for the
 * caller to stop and destroy.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace TaldaRio {
    /// <summary>
    /// A set of keyed clips a Shouter plays. Each shout gets its own AudioSource on the shouter's GameObject; a key with
    /// several clips plays one of them at random unless an index is given.
    /// </summary>
    public abstract class ShouterBank {
        private readonly Dictionary<string, List<AudioClip>> clips = new Dictionary<string, List<AudioClip>> ();
        private readonly Dictionary<string, float> volumes = new Dictionary<string, float> ();

        protected IShouter Owner { get; private set; }

        public bool Init (IShouter owner) {
            Owner = owner;
            clips.Clear ();
            volumes.Clear ();
            // Short-circuits: InitBank is not called for an owner that is not a MonoBehaviour, and
            // the bank stays empty.
            return owner is MonoBehaviour && InitBank ();
        }

        protected abstract bool InitBank ();

        /// <summary>
        /// Sources already added to the owner's GameObject are not removed here.
        /// </summary>
        public virtual void Cleanup () {
            clips.Clear ();
            volumes.Clear ();
            Owner = null;
        }

        public string[] GetKeys () {
            return clips.Keys.ToArray ();
        }

        public bool HasShout (string key) {
            List<AudioClip> list;
            return clips.TryGetValue (key.ToLowerInvariant (), out list) && list.Count > 0;
        }

        public IEnumerable<AudioClip> GetClips () {
            return clips.Values.SelectMany (list => list);
        }

        protected void AddClip (string key, AudioClip clip, float volume) {
            if (clip == null) {
                return;
            }
            key = key.ToLowerInvariant ();
            List<AudioClip> list;
            if (!clips.TryGetValue (key, out list)) {
                clips[key] = list = new List<AudioClip> ();
            }
            list.Add (clip);
            // Volume is kept per key, so the last AddClip for a key sets the volume of all its
            // clips.
            volumes[key] = volume;
        }

        public AudioSource Shout (string key, Action onFinished) {
            return Shout (key, -1, onFinished);
        }

        public AudioSource Shout (string key, int index, Action onFinished) {
            AudioSource source = CreateSource (key, index, false);
            // onFinished still runs when nothing can play, so callers waiting on it still get
            // their callback.
            if (source == null) {
                if (onFinished != null) {
                    onFinished ();
                }
                return null;
            }
            source.Play ();
            ((MonoBehaviour)Owner).StartCoroutine (FinishShout (source, onFinished));
            return source;
        }

        public AudioSource ShoutLoop (string key) {
            AudioSource source = CreateSource (key, -1, true);
            if (source != null) {
                source.Play ();
            }
            return source;
        }

        /// <summary>
        /// The source is created but not played; the caller owns it and must destroy it.
        /// </summary>
        public AudioSource LoadShout (string key, bool loop) {
            return CreateSource (key, -1, loop);
        }

        private AudioSource CreateSource (string key, int index, bool loop) {
            key = key.ToLowerInvariant ();
            List<AudioClip> list;
            var owner = Owner as MonoBehaviour;
            if (owner == null || !clips.TryGetValue (key, out list) || list.Count == 0) {
                return null;
            }
            // Each call adds a new AudioSource component; only Shout removes it again.
            AudioSource source = owner.gameObject.AddComponent<AudioSource> ();
            // A given index wraps by modulo, so index 5 with 3 clips picks clip 2; any negative
            // index picks at random, and Random.Range's int upper bound is exclusive.
            source.clip = list[index >= 0 ? index % list.Count : UnityEngine.Random.Range (0, list.Count)];
            source.loop = loop;
            source.volume = volumes[key];
            return source;
        }

        private static IEnumerator FinishShout (AudioSource source, Action onFinished) {
            // WaitForSeconds counts scaled time, so a changed Time.timeScale shifts the end; the
            // null check uses Unity's destroyed-object comparison for a source removed in the
            // meantime.
            yield return new WaitForSeconds (source.clip.length);
            if (source != null) {
                UnityEngine.Object.Destroy (source);
            }
            if (onFinished != null) {
                onFinished ();
            }
        }
    }
}
