/*
 * Shows at most one speech bubble of type T at a time, using static state that Speak, Say and
 * Finish all share. Speak first decides what happens to the speech already on screen: the new one
 * can wait in the queue, be dropped, or replace it. It then instantiates the prefab, records the
 * new bubble as current and starts the Say coroutine. Say keeps the bubble invisible for the
 * delay, fills in the labels, waits for the duration and then calls Finish. Finish destroys the
 * bubble, reports to its callback and starts the next queued speech.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using TaldaRio.Extensions;
using UnityEngine;

namespace TaldaRio {
    /// <summary>
    /// A speech bubble (the prefab Prefabs/Widgets/&lt;T&gt;: LabelText, optional LabelTitle and Bubble) that says one
    /// thing at a time at vPAlign for Duration seconds. A new speech replaces the current one, unless it is queued
    /// (it waits) or has a lower priority (it is dropped).
    /// </summary>
    public abstract class Announcer<T> : Node where T : Announcer<T> {
        /// <summary>
        /// Error ids the client finds itself, numbered after the server's game message ids (locale WOFGame.Error&lt;id&gt;).
        /// </summary>
        public enum ERRORS {
            ERR_NO_CONSONNANTS_LEFT = 2,
            ERR_NO_VOWELS_LEFT = 3
        }

        /// <summary>
        /// Static fields of a generic class exist once per closed type, so each Announcer subclass
        /// has its own current speech, priority and waiting queue.
        /// </summary>
        private static T current;
        private static int currentPriority;
        private static readonly Queue<Action> waiting = new Queue<Action> ();

        private Action<T> onFinished;

        public static void Speak (string text, string title = null, float delay = 0f, int priority = 0, int sortingOrder = 0,
            bool queued = false, bool flipX = false, bool flipY = false, Transform vPAlign = null, float Duration = 3f, Action<T> onFinished = null) {
            if (current != null) {
                if (queued) {
                    // The queued speech is stored with queued set to false, so when it is replayed
                    // it is shown, or handled by priority, instead of being queued again.
                    waiting.Enqueue (() => Speak (text, title, delay, priority, sortingOrder, false, flipX, flipY, vPAlign, Duration, onFinished));
                    return;
                }
                // An equal priority replaces the current speech and only a lower one is dropped.
                // For example, with current priority 2, a new speech of priority 1 is dropped but
                // one of priority 2 is shown. A dropped speech still calls onFinished, with null,
                // so the caller learns that nothing was shown.
                if (priority < currentPriority) {
                    if (onFinished != null) {
                        onFinished (null);
                    }
                    return;
                }
                // Passing false destroys the replaced bubble and runs its callback without
                // starting a queued speech, because this call is about to become the current one.
                current.Finish (false);
            }

            var prefab = Redirector.LoadResource ("Prefabs/Widgets/" + typeof (T).Name) as GameObject;
            if (prefab == null) {
                PSLog.W (CommonLogCategories.Scene).Invoke (PSLog.Format ("No {0} to say: {1}", typeof (T).Name, text));
                if (onFinished != null) {
                    onFinished (null);
                }
                return;
            }

            // The bubble appears at vPAlign's position, or at the world origin when no anchor is
            // given.
            var announcer = ((GameObject)Instantiate (prefab, vPAlign != null ? vPAlign.position : Vector3.zero, Quaternion.identity)).GetComponent<T> ();
            current = announcer;
            currentPriority = priority;
            announcer.onFinished = onFinished;
            // The sorting order is applied to every Renderer in the prefab's hierarchy.
            foreach (var spriteRenderer in announcer.GetComponentsInChildren<Renderer> ()) {
                spriteRenderer.sortingOrder = sortingOrder;
            }
            // Flipping mirrors the Bubble child by giving it a negative scale on the chosen axis.
            announcer.GetChildTransform ("Bubble").Map (b => b.localScale = new Vector3 (flipX ? -1f : 1f, flipY ? -1f : 1f, 1f));
            announcer.StartCoroutine (announcer.Say (text, title, delay, Duration));
        }

        private IEnumerator Say (string text, string title, float delay, float duration) {
            // A zero scale hides the instantiated bubble during the delay, and the saved scale is
            // restored afterwards.
            Vector3 scale = transform.localScale;
            transform.localScale = Vector3.zero;
            yield return new WaitForSeconds (delay);
            transform.localScale = scale;
            GetChildLabel ("LabelText").text = text;
            // A null title becomes an empty string, so the title label shows no text.
            GetChildLabel ("LabelTitle").Map (label => label.text = title ?? string.Empty);
            yield return new WaitForSeconds (duration);
            Finish (true);
        }

        private void Finish (bool next) {
            // The current speech is cleared only if it is still this bubble, so a bubble that has
            // been replaced cannot clear the one that replaced it.
            if (current == this) {
                current = null;
            }
            Destroy (gameObject);
            if (onFinished != null) {
                onFinished ((T)this);
            }
            // The queue moves on only when a speech ends naturally. onFinished runs first, so a
            // speech that the callback starts itself comes before anything waiting in the queue.
            if (next && current == null && waiting.Count > 0) {
                waiting.Dequeue () ();
            }
        }
    }
}
