/*
 * Wraps Resources.Load so that callers choose between a path under the Resources root and the same
 * path under the game's folder. The Exists checks load the asset to test it, so each check costs a
 * full load. Scene loading passes straight through to SceneManager.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

namespace TaldaRio
{
    /// <summary>
    /// Resolves resources either from the shared framework folder (the Resources root) or from the game's own
    /// folder (ProjectSettings.GetResourceFolder), where a game overrides or adds prefabs.
    /// </summary>
    public static class Redirector
    {
        private const string POPUPS_FOLDER = "Prefabs/Popups/";

        public static Object LoadResource(string path)
        {
            return Resources.Load(path);
        }

        public static Object LoadResourceGame(string path)
        {
            return Resources.Load(GamePath(path));
        }

        public static bool Exists(string path)
        {
            return LoadResource(path) != null;
        }

        public static bool GameExists(string path)
        {
            return LoadResourceGame(path) != null;
        }

        public static bool PopupExists(string popupName)
        {
            return Exists(POPUPS_FOLDER + popupName);
        }

        public static bool PopupGameExists(string popupName)
        {
            return GameExists(POPUPS_FOLDER + popupName);
        }

        public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode)
        {
            return SceneManager.LoadSceneAsync(sceneName, mode);
        }

        private static string GamePath(string path)
        {
            // Always uses the game's own folder, never the parent's, so a clone game looks only in
            // its own folder here.
            return Utils.CombinePaths(ProjectSettings.GetResourceFolder(false), path);
        }
    }
}
