using System;
using System.Collections;
using UnityEngine;

namespace TaldaRio.Extensions
{
    /// <summary>
    /// Coroutine helpers: delayed calls and job sequences.
    /// </summary>
    public static class CoroutineExt
    {
        /// <summary>
        /// A job that calls the action.
        /// </summary>
        public static IEnumerator Do(Action action)
        {
            action();
            yield break;
        }

        /// <summary>
        /// Runs the jobs one after the other on the owner; null jobs are skipped.
        /// </summary>
        public static IEnumerator Chain(MonoBehaviour owner, params IEnumerator[] jobs)
        {
            foreach (var job in jobs)
            {
                if (job != null)
                    yield return owner.StartCoroutine(job);
            }
        }

        /// <summary>
        /// Calls action with args after the delay (scaled time).
        /// </summary>
        public static Coroutine WaitForSecondAndExec(this MonoBehaviour owner, float seconds, Action<object[]> action, params object[] args)
        {
            return owner.StartCoroutine(WaitAndExec(new WaitForSeconds(seconds), () => action(args)));
        }

        public static Coroutine WaitForSecondsAndExec(this MonoBehaviour owner, float seconds, Action action)
        {
            return owner.StartCoroutine(WaitAndExec(new WaitForSeconds(seconds), action));
        }

        /// <summary>
        /// Calls action with args after the frames.
        /// </summary>
        public static Coroutine WaitForFramesAndExec(this MonoBehaviour owner, int frames, Action<object[]> action, params object[] args)
        {
            return owner.StartCoroutine(WaitFramesAndExec(frames, () => action(args)));
        }

        private static IEnumerator WaitAndExec(YieldInstruction wait, Action action)
        {
            yield return wait;
            action();
        }

        private static IEnumerator WaitFramesAndExec(int frames, Action action)
        {
            for (int i = 0; i < frames; i++)
                yield return null;
            action();
        }
    }
}
