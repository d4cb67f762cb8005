// Stand-in for the Unity engine: UnityEngine.SceneManagement. A scene is a JSON view in the output's Scenes folder (see ViewLoader).
using System.IO;

namespace UnityEngine.SceneManagement
{
	public enum LoadSceneMode { Single, Additive }

	public struct Scene
	{
		public string name { get; internal set; }
	}

	public static class SceneManager
	{
		static Scene active;

		public static Scene GetActiveScene() => active;

		public static void LoadScene(string sceneName) => LoadSceneAsync(sceneName, LoadSceneMode.Single);

		public static void LoadScene(string sceneName, LoadSceneMode mode) => LoadSceneAsync(sceneName, mode);

		// Done at the start of the next frame: Single mode destroys every root not kept by DontDestroyOnLoad, then the new
		// scene's objects get Awake and OnEnable; Start follows before their first Update.
		public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode = LoadSceneMode.Single)
		{
			var operation = new AsyncOperation();
			PlayerLoop.pendingLoads.Enqueue(() =>
			{
				var file = Path.Combine(ViewLoader.Folder("Scenes"), sceneName + ".json");
				if (!File.Exists(file))
				{
					Debug.LogError("Scene '" + sceneName + "' couldn't be loaded: no " + file);
					return;
				}
				if (mode == LoadSceneMode.Single)
				{
					PlayerLoop.DestroyScene();
					active = new Scene { name = sceneName };
				}
				PlayerLoop.Bring(ViewLoader.Build(File.ReadAllText(file), file).ToArray());
				operation.isDone = true;
			});
			return operation;
		}
	}
}
