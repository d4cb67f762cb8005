/*
 * Static helpers that fire the quiz success and failure sound keys through the Shouter of the
 * persistent GameClient singleton.
 */
using UnityEngine;

namespace TaldaRio
{
    public static class CommonSFX
    {

        public static void PlayQuizSuccess()
        {
            PersistentSingleton<GameClient, ShowInHierarchyNoSpawn>.Instance.Shouter.Shout(CommonShouterKeys.QuizSuccess);
        }

        public static void PlayQuizFailure()
        {
            PersistentSingleton<GameClient, ShowInHierarchyNoSpawn>.Instance.Shouter.Shout(CommonShouterKeys.QuizFailure);
        }

    }
}
