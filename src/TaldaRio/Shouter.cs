/*
 * Plays sound effects, looping effects and background music by routing string or enum keys to
 * registered ShouterBank objects, with one singleton per concrete type. Initialize reads the
 * default music volume and lets subclasses register banks through InitBanks. It also stops all
 * loops once a scene travel completes. Each register or unregister rebuilds a key-to-bank lookup
 * that Shout, ShoutLoop, LoadShout and ShoutMusic consult. Loops are tracked by key in loopBank so
 * they can be stopped one by one, per bank or all at once, and static wrappers forward to the
 * singleton Instance.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;
using TaldaRio.Extensions;
using TaldaRio.Events;

namespace TaldaRio
{

    public abstract class Shouter<T> : SingletonDefault<T>, IShouter
        where T : Shouter<T>
    {

        /// <summary>
        /// Source of the current background track; ShoutMusic replaces it with a freshly loaded
        /// source whenever it starts a new track or volume.
        /// </summary>
        public AudioSource bgSource;

        /// <summary>
        /// Overwritten in Initialize from the project music settings; ShoutMusic falls back to it
        /// when no positive volume is given.
        /// </summary>
        public float DefaultBackgroundVolume;
        /// <summary>
        /// Volume the current background track was last faded to. MuteMusic restores it on unmute,
        /// and EnableMusic(false) sets it to 0.
        /// </summary>
        private float backgroundVolume;


        /// <summary>
        /// Banks in registration order; when two banks report the same key, UpdateBanks lets the
        /// later one win.
        /// </summary>
        [NonSerialized]
        private List<ShouterBank> shouterBanks = new List<ShouterBank>();

        /// <summary>
        /// Key-to-bank lookup rebuilt by UpdateBanks; GetShouterBank lowercases keys before reading
        /// it.
        /// </summary>
        [NonSerialized]
        private Dictionary<String, ShouterBank> bankLUT = new Dictionary<string, ShouterBank>();

        /// <summary>
        /// Clips gathered from the banks, cleared and refilled by UpdateBanks on every registration
        /// change.
        /// </summary>
        [HideInInspector]
        public List<AudioClip> clipReferenceMap = new List<AudioClip>();


        /// <summary>
        /// Keys waiting for QueueShout playback. The head stays in the queue while it plays and is
        /// removed from its finished callback.
        /// </summary>
        private Queue<String> shoutQueue = new Queue<string>();
        /// <summary>
        /// Local switch set by EnableMusic, separate from the AudioManager check in IsMusicEnabled;
        /// while it is false ShoutMusic plays nothing.
        /// </summary>
        private bool musicEnabled = true;


        /// <summary>
        /// Active loops keyed by the exact string passed to ShoutLoop, with at most one entry per
        /// key.
        /// </summary>
        [NonSerialized]
        private readonly Dictionary<String, LoopSource> loopBank = new Dictionary<string, LoopSource>();

        protected Shouter()
        {
        }

        /// <summary>
        /// False whenever no AudioManager instance exists; the same holds for IsSfxEnabled.
        /// </summary>
        public bool IsMusicEnabled
        {
            get
            {
                return AudioManager.Instance != null && AudioManager.Instance.IsMusicEnabled();
            }
        }

        public bool IsSfxEnabled
        {
            get { return AudioManager.Instance != null && AudioManager.Instance.IsSfxEnabled(); }
        }

        abstract public List<String> GetKeys();

        /// <summary>
        /// Registers the listener that stops running loops once a scene travel completes.
        /// </summary>
        protected override void Initialize()
        {
            base.Initialize();

            this.DefaultBackgroundVolume = BaseSettings<ProjectSettings>.GetInstance().MusicSettings.DefaultBackgroundVolume;

            InitBanks();

            GlobalEventManager.AddListener<AppLifeCycleTravelCompletedEvent>(OnTravelToSceneCompleted);
        }

        protected void OnTravelToSceneCompleted(AppLifeCycleTravelCompletedEvent e)
        {
            this.StopAllLoops();
        }

        /// <summary>
        /// Empty hook called from Initialize; subclasses override it to call RegisterBank.
        /// </summary>
        protected virtual void InitBanks()
        {
        }

        /// <summary>
        /// Stops at the first bank that fails to register, and banks registered before it stay
        /// registered. An empty list returns true.
        /// </summary>
        public virtual bool RegisterBanks(List<ShouterBank> banks)
        {
            foreach (ShouterBank bank in banks)
            {
                if (!RegisterBank(bank))
                {
                    return false;
                }
            }
            return true;
        }
        /// <summary>
        /// A bank already in the list is rejected with false. A new bank is kept only if its Init
        /// accepts this shouter; otherwise it is unregistered again, which stops its loops and runs
        /// its Cleanup.
        /// </summary>
        public virtual bool RegisterBank(ShouterBank bank)
        {
            if (shouterBanks.AddUnique(bank))
            {

                if (bank.Init(this))
                {
                    UpdateBanks();

                    return true;
                }
                else
                {
                    UnregisterBank(bank);
                }
            }
            return false;
        }

        /// <summary>
        /// Stops at the first bank that was not registered; banks removed before it stay removed.
        /// </summary>
        public virtual bool UnregisterBanks(List<ShouterBank> banks)
        {
            foreach (ShouterBank bank in banks)
            {
                if (!UnregisterBank(bank))
                {
                    return false;
                }
            }
            return true;
        }
        /// <summary>
        /// Stops the loops this bank owns before calling Cleanup, then rebuilds the lookup so its
        /// keys no longer resolve.
        /// </summary>
        public virtual bool UnregisterBank(ShouterBank bank)
        {
            if (shouterBanks.Remove(bank))
            {
                this.StopLoopsFrom(bank);
                bank.Cleanup();
                UpdateBanks();

                return true;
            }
            return false;
        }

        /// <summary>
        /// Maps each key a bank reports, and holds a shout for, to that bank. Iterating in
        /// registration order lets a later bank override an earlier one for the same key. The
        /// bank's clip list is appended once for every matching key.
        /// </summary>
        protected virtual void UpdateBanks()
        {
            bankLUT.Clear();

            clipReferenceMap.Clear();

            for (int i = 0; i < shouterBanks.Count; i++)
            {
                ShouterBank bank = shouterBanks[i];
                String[] keys = bank.GetKeys();
                for (int index = 0; index < keys.Length; index++)
                {
                    if (bank.HasShout(keys[index]))
                    {
                        bankLUT[keys[index]] = bank;

                        clipReferenceMap.AddRange(bank.GetClips());
                    }
                }
            }
        }

        /// <summary>
        /// Lowercases the key with invariant culture, so "Jump" and "jump" find the same bank.
        /// Returns null when no bank holds the key.
        /// </summary>
        public virtual ShouterBank GetShouterBank(String shout)
        {
            shout = shout.ToLowerInvariant();
            if (bankLUT.ContainsKey(shout))
            {
                return bankLUT[shout];
            }
            return null;
        }

        /// <summary>
        /// The lookup uses the lowercased key, but the bank's own HasShout receives the key as
        /// given.
        /// </summary>
        public virtual bool HasShout(string shout)
        {
            ShouterBank bank = GetShouterBank(shout);
            return bank != null && bank.HasShout(shout);
        }

        public static bool HasShoutStatic(string shout)
        {
            T instance = Shouter<T>.Instance;
            return instance.HasShout(shout);
        }

        public virtual bool IsMusicPlaying()
        {
            return bgSource != null && bgSource.isPlaying;
        }

        /// <summary>
        /// Fades over one second to 0 when muting, or back to backgroundVolume when unmuting. Does
        /// nothing when no music is playing, and leaves backgroundVolume untouched so unmuting can
        /// restore it.
        /// </summary>
        public virtual void MuteMusic(bool mute)
        {
            if (bgSource != null && bgSource.isPlaying)
            {
                AudioManager.Instance.PlayFade(this.bgSource, this.bgSource.volume, (!mute) ? this.backgroundVolume : 0f, 1f, false, false, AudioManager.SoundClass.Music);
            }

        }

        /// <summary>
        /// Disabling fades the current track to 0 over 0.25 seconds and zeroes backgroundVolume.
        /// Enabling only sets the flag and restarts no music.
        /// </summary>
        public virtual void EnableMusic(bool enable)
        {
            this.musicEnabled = enable;

            if (!enable && this.bgSource)
            {
                AudioManager.Instance.PlayFade(this.bgSource, this.bgSource.volume, 0f, 0.25f, true, false, AudioManager.SoundClass.Music);
                this.backgroundVolume = 0f;
            }
        }

        /// <summary>
        /// Returns true without playing while music is disabled by EnableMusic, and false for a
        /// null or empty key.
        /// </summary>
        public virtual bool ShoutMusic(String shout, float volume = -1f)
        {
            if (!this.musicEnabled)
            {
                PSLog.D(CommonLogCategories.Shouter).Invoke(PSLog.Format("Can not play music {0} because music has been disabled!", shout));
                return true;
            }

            PSLog.D(CommonLogCategories.Shouter).Invoke(PSLog.Format("ShoutMusic {0}", shout));

            if (String.IsNullOrEmpty(shout))
            {
                PSLog.D(CommonLogCategories.Shouter).Invoke(PSLog.Format("Can not play a BG music with a null key!"));
                return false;
            }

            bool playNew = false;

            // A volume of 0 or less selects DefaultBackgroundVolume, and both volumes are clamped
            // to 0..1. Example: volume -1 with a default of 0.6 and a current volume of 0.6 means
            // no volume change, so a new source plays only if the clip differs.
            float desiredVolume = Mathf.Clamp01((volume <= 0f) ? DefaultBackgroundVolume : volume);
            float currentVolume = Mathf.Clamp01(backgroundVolume);
            playNew = (desiredVolume != currentVolume);

            AudioSource fadeOutSource = null;
            // Loads a new looping source on every call; below it is either adopted as bgSource or
            // destroyed.
            AudioSource audioSource = LoadShout(shout, true);
            if (audioSource != null && audioSource.clip)
            {
                // Clips are compared by name. Example: the same track playing at 0.6 and requested
                // at 0.3 already has playNew set by the volume check, so it restarts on the new
                // source.
                if ((this.bgSource == null || this.bgSource.clip == null || (this.bgSource &&
                        !this.bgSource.clip.name.Equals(audioSource.clip.name))))
                {
                    playNew = true;
                }

                fadeOutSource = this.bgSource;
            }

            if (playNew && audioSource && audioSource.clip)
            {

                // The new source fades from the old volume to the desired one over 1 second, and
                // the old source fades out over 0.25 seconds. If that fade cannot start, the old
                // source is destroyed at once.
                if (IsMusicEnabled)
                {
                    AudioManager.Instance.PlayFade(audioSource, currentVolume, desiredVolume, 1f, false, false, AudioManager.SoundClass.Music);
                    if (fadeOutSource)
                    {
                        if (fadeOutSource.clip)
                        {
                            if (!AudioManager.Instance.PlayFade(fadeOutSource, currentVolume, 0f, 0.25f, true, true, AudioManager.SoundClass.Music))
                            {
                                fadeOutSource.DestroySafe();
                            }
                        }
                        else
                        {
                            fadeOutSource.DestroySafe();
                        }
                    }
                }
                else
                {
                    // The new track still starts, but at volume 0, and the old source is destroyed
                    // without a fade.
                    audioSource.volume = 0f;
                    audioSource.Play();
                    fadeOutSource.DestroySafe();
                }

                this.backgroundVolume = desiredVolume;
                this.bgSource = audioSource;

            }
            else if (audioSource && audioSource.clip)
            {
                // Same clip at the same volume: the freshly loaded duplicate is discarded and the
                // old source keeps playing.
                audioSource.DestroySafe();
            }

            // True whenever a background source exists, even if this call changed nothing.
            return this.bgSource != null;
        }

        public virtual AudioSource GetCurrentMusic()
        {
            return this.bgSource;
        }

        /// <summary>
        /// When no bank holds the key or sound effects are disabled, onFinished still runs
        /// immediately, so callers that wait on it, such as the shout queue, keep advancing.
        /// </summary>
        public virtual AudioSource Shout(String shout, Action onFinished = null)
        {
            ShouterBank bank = GetShouterBank(shout);
            if (bank != null && IsSfxEnabled)
            {
                return bank.Shout(shout, onFinished);
            }
            else
            {
                PSLog.D(CommonLogCategories.Shouter).Invoke(PSLog.Format("Failed to play {0}, no ShouterBank registered for it!", shout));
                if (onFinished != null)
                {
                    onFinished();
                }
            }
            return null;
        }

        /// <summary>
        /// The static wrappers read Instance on every call and forward their arguments unchanged.
        /// </summary>
        public static AudioSource ShoutStatic(String shout, Action onFinished = null)
        {
            T instance = Shouter<T>.Instance;
            return instance.Shout(shout, onFinished);
        }

        /// <summary>
        /// Has the same failure handling as the key-only overload; index is passed to the bank
        /// unchanged.
        /// </summary>
        public virtual AudioSource Shout(String shout, int index, Action onFinished = null)
        {
            ShouterBank bank = GetShouterBank(shout);

            if (bank != null && IsSfxEnabled)
            {
                return bank.Shout(shout, index, onFinished);
            }
            else
            {
                PSLog.D(CommonLogCategories.Shouter).Invoke(PSLog.Format("Failed to play {0}, no ShouterBank registered for it!", shout));
                if (onFinished != null)
                {
                    onFinished();
                }
            }
            return null;
        }

        public static AudioSource ShoutStatic(String shout, int index, Action onFinished = null)
        {
            T instance = Shouter<T>.Instance;
            return instance.Shout(shout, index, onFinished);
        }

        /// <summary>
        /// Any loop already running under this key is stopped without a fade first, so a key holds
        /// at most one loop. The bank is stored as the loop's owner so that StopLoopsFrom can find
        /// it later.
        /// </summary>
        public virtual AudioSource ShoutLoop(String shout)
        {
            StopShoutLoop(shout, false);

            ShouterBank bank = GetShouterBank(shout);

            if (bank != null && IsSfxEnabled)
            {
                loopBank[shout] = new LoopSource(bank, bank.ShoutLoop(shout));
                return loopBank[shout].Audio;
            }

            // Nothing is stored in loopBank on failure.
            PSLog.D(CommonLogCategories.Shouter).Invoke(PSLog.Format("Failed to play {0} as loop, no ShouterBank registered for it!", shout));
            return null;
        }

        public static AudioSource ShoutLoopStatic(String shout)
        {
            T instance = Shouter<T>.Instance;
            return instance.ShoutLoop(shout);
        }


        public virtual LoopSource GetActiveShoutLoop(String shout)
        {
            return loopBank.ContainsKey(shout) ? loopBank[shout] : null;
        }

        /// <summary>
        /// Does nothing, and leaves loopBank unchanged, when no AudioManager exists. Each loop
        /// fades out over 0.25 seconds as a sound effect; a loop whose fade cannot start is stopped
        /// and destroyed directly.
        /// </summary>
        public virtual void StopAllLoops(bool fade = true)
        {
            if (AudioManager.Instance != null)
            {
                foreach (KeyValuePair<String, LoopSource> kvp in loopBank)
                {
                    AudioSource audioSource = (kvp.Value.Audio != null) ? kvp.Value.Audio : null;
                    if (audioSource != null)
                    {
                        if (fade)
                        {
                            bool hasFade = AudioManager.Instance.PlayFade(audioSource, audioSource.volume, 0f, 0.25f, true, true, AudioManager.SoundClass.Sfx);
                            if (!hasFade)
                            {
                                audioSource.Stop();
                                audioSource.DestroySafe();
                            }
                        }
                        else
                        {
                            audioSource.Stop();
                            audioSource.DestroySafe();
                        }
                    }
                }
                loopBank.Clear();
            }


        }

        /// <summary>
        /// Also collects loops whose owner is null. Keys are gathered first because StopShoutLoop
        /// removes entries, and changing a Dictionary while enumerating it throws.
        /// </summary>
        public virtual void StopLoopsFrom(ShouterBank bank)
        {
            List<string> curLoops = new List<string>();
            foreach (var kvp in loopBank)
            {
                LoopSource source = kvp.Value;
                if (source.Owner == null || source.Owner.Equals(bank))
                {
                    curLoops.Add(kvp.Key);
                }
            }

            foreach (var loopRef in curLoops)
            {
                StopShoutLoop(loopRef);
            }
        }

        public static void StopLoopsFromSatic(ShouterBank bank)
        {
            T instance = Shouter<T>.Instance;
            instance.StopLoopsFrom(bank);
        }


        /// <summary>
        /// Returns without removing the entry when AudioManager is missing. Looping is switched off
        /// before the fade so the clip cannot wrap around during it. A fateTime of 0 or less stops
        /// the loop at once.
        /// </summary>
        public virtual void StopShoutLoop(String shout, bool fade = true, float fateTime = 0.25f)
        {
            if (!loopBank.ContainsKey(shout) || AudioManager.Instance == null)
            {
                return;
            }

            if (loopBank[shout].Audio != null)
            {
                AudioSource audioSource = loopBank[shout].Audio;
                if (audioSource != null)
                {
                    if (fade && fateTime > 0f)
                    {
                        audioSource.loop = false;
                        bool hasFade = AudioManager.Instance.PlayFade(audioSource, audioSource.volume, 0f, fateTime, true, true, AudioManager.SoundClass.Sfx);

                        if (!hasFade)
                        {
                            audioSource.Stop();
                            audioSource.DestroySafe();
                        }
                    }
                    else
                    {
                        audioSource.Stop();
                        audioSource.DestroySafe();
                    }

                }
            }
            loopBank.Remove(shout);
        }

        public static void StopShoutLoopStatic(String shout, bool fade = true, float fateTime = 0.25f)
        {
            T instance = Shouter<T>.Instance;
            instance.StopShoutLoop(shout, fade, fateTime);
        }

        /// <summary>
        /// Lets the current pass finish instead of fading: looping is switched off and the source
        /// is destroyed after the clip's remaining time. Example: a 4 second clip at time 1.5 is
        /// destroyed 2.5 seconds later. Needs no AudioManager.
        /// </summary>
        public virtual void ClearShoutLoop(String shout)
        {
            if (!loopBank.ContainsKey(shout))
            {
                return;
            }

            if (loopBank[shout].Audio != null)
            {
                AudioSource audioSource = (loopBank[shout].Audio != null) ? loopBank[shout].Audio : null;
                if (audioSource != null)
                {
                    audioSource.loop = false;
                    Utils.DestroyObj(audioSource, audioSource.clip.length - audioSource.time);
                }
            }
            loopBank.Remove(shout);
        }

        public static void ClearShoutLoopStatic(String shout)
        {
            T instance = Shouter<T>.Instance;
            instance.ClearShoutLoop(shout);
        }

        /// <summary>
        /// Skips the IsSfxEnabled check that Shout applies; ShoutMusic calls it with loop set to
        /// true.
        /// </summary>
        public virtual AudioSource LoadShout(String shout, bool loop)
        {
            ShouterBank bank = GetShouterBank(shout);
            if (bank != null)
            {
                return bank.LoadShout(shout, loop);
            }
            else
            {
                PSLog.D(CommonLogCategories.Shouter).Invoke(PSLog.Format("Failed to play {0}, no ShouterBank registered for it!", shout));
            }
            return null;
        }

        public static AudioSource LoadShoutStatic(String shout, bool loop)
        {
            T instance = Shouter<T>.Instance;
            return instance.LoadShout(shout, loop);
        }

        /// <summary>
        /// Plays the head of the queue, then its finished callback dequeues it and recurses to play
        /// the next, until the queue is empty. A failed Shout calls back synchronously, so a run of
        /// keys that cannot play drains by recursion within one call.
        /// </summary>
        private void ProcessShoutQueue()
        {
            if (shoutQueue.Count > 0)
            {
                Shout(shoutQueue.Peek(), () =>
                      {
                          this.shoutQueue.Dequeue();
                          ProcessShoutQueue();
                      });
            }
        }

        /// <summary>
        /// Starts processing only when the queue was empty before this key; otherwise the running
        /// chain reaches this key after the earlier shouts finish.
        /// </summary>
        public virtual void QueueShout(String shout)
        {
            shoutQueue.Enqueue(shout);
            if (shoutQueue.Count == 1)
            {
                ProcessShoutQueue();
            }
        }
        /// <summary>
        /// This and the enum overloads below turn the value into its key with Name(true) and defer
        /// to the string overloads, so they share their lookup, failure handling and loop tracking.
        /// </summary>
        public virtual AudioSource Shout(Enum shout, Action onFinished = null)
        {
            return Shout(shout.Name(true), onFinished);
        }

        public virtual AudioSource Shout(Enum shout, int index, Action onFinished = null)
        {
            return Shout(shout.Name(true), index, onFinished);
        }

        public virtual LoopSource GetActiveShoutLoop(Enum shout)
        {
            return this.GetActiveShoutLoop(shout.Name(true));
        }

        public virtual AudioSource ShoutLoop(Enum shout)
        {
            return ShoutLoop(shout.Name(true));
        }

        public virtual void StopShoutLoop(Enum shout, bool fade = true, float fateTime = 0.25f)
        {
            StopShoutLoop(shout.Name(true), fade, fateTime);
        }

        public virtual void ClearShoutLoop(Enum shout)
        {
            ClearShoutLoop(shout.Name(true));
        }

        public virtual bool ShoutMusic(Enum shout, float volume = -1f)
        {
            return ShoutMusic(shout.Name(true), volume);
        }

        public virtual AudioSource LoadShout(Enum shout, bool loop)
        {
            return LoadShout(shout.Name(true), loop);
        }

        public virtual void QueueShout(Enum shout)
        {
            QueueShout(shout.Name(true));
        }
    }
}
