using UnityEngine;

namespace TaldaRio.Extensions
{
    public static class AudioExt
    {
        /// <summary>
        /// Stops and removes the audio source, if it is still there.
        /// </summary>
        public static void DestroySafe(this AudioSource source)
        {
            if (source)
            {
                source.Stop();
                Object.Destroy(source);
            }
        }
    }
}
