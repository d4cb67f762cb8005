// Stand-in for the Unity player: loads the entry scene, runs frames and plays the user's hand and eyes (tap, type, back, show).
using System;
using System.Linq;
using System.Text;
using System.Threading;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace UnityPlayer
{
	public class Player
	{
		public const float FrameSeconds = 1f / 30;

		public Player(string persistentDataPath)
		{
			if (persistentDataPath != null)
				Application.persistentDataPath = persistentDataPath;
			// The game's scripts live in the Game assembly: load it so the views can name its components.
			AppDomain.CurrentDomain.Load("Game");
		}

		public void Start(string sceneName = "EntryScene")
		{
			SceneManager.LoadScene(sceneName);
			PlayerLoop.RunFrame();
		}

		public void Frame()
		{
			PlayerLoop.RunFrame();
			Thread.Sleep(TimeSpan.FromSeconds(FrameSeconds));
		}

		public void Wait(float seconds)
		{
			var end = DateTime.UtcNow.AddSeconds(seconds);
			do
				Frame();
			while (DateTime.UtcNow < end);
		}

		// Runs frames until the condition holds or the time is up; tells whether it held.
		public bool WaitFor(Func<bool> condition, float seconds)
		{
			var end = DateTime.UtcNow.AddSeconds(seconds);
			while (!condition())
			{
				if (DateTime.UtcNow >= end)
					return false;
				Frame();
			}
			return true;
		}

		// The active object of that name or path (A/B) on top: the one made last, so an open popup's before the scene's.
		public GameObject Find(string path)
		{
			var parts = path.Trim('/').Split('/');
			return UnityEngine.Object.FindObjectsOfType(typeof(GameObject)).Cast<GameObject>().LastOrDefault(candidate => Matches(candidate.transform, parts));
		}

		static bool Matches(Transform transform, string[] parts)
		{
			for (int i = parts.Length - 1; i >= 0; i--, transform = transform.parent)
				if (transform == null || transform.name != parts[i])
					return false;
			return true;
		}

		// Presses and releases the mouse over the object, as a finger would.
		public bool Tap(string path)
		{
			var target = Find(path);
			if (target == null || Camera.main == null)
				return false;
			var renderer = target.GetComponent<Renderer>();
			var point = Camera.main.WorldToScreenPoint(renderer != null ? renderer.bounds.center : target.transform.position);
			Input.PressMouse(new Vector2(point.x, point.y));
			Frame();
			Input.ReleaseMouse();
			Frame();
			Frame();
			return true;
		}

		// "\n" in the text is the return key.
		public void Type(string text)
		{
			Input.TypeText(text.Replace("\\n", "\n"));
			Frame();
		}

		public void Back()
		{
			Input.PressKey(KeyCode.Escape);
			Frame();
		}

		public static bool IsPopup(GameObject gameObject)
		{
			return gameObject.GetComponents<MonoBehaviour>().Any(c => IsA(c.GetType(), "TaldaRio.Popup"));
		}

		static bool IsA(Type type, string fullName)
		{
			for (; type != null; type = type.BaseType)
				if (type.FullName == fullName)
					return true;
			return false;
		}

		public string Show()
		{
			var all = UnityEngine.Object.FindObjectsOfType(typeof(GameObject)).Cast<GameObject>().ToArray();
			var text = new StringBuilder();
			text.AppendLine("scene: " + SceneManager.GetActiveScene().name);
			text.AppendLine("popups: " + string.Join(", ", all.Where(IsPopup).Select(g => g.name)));
			foreach (var label in UnityEngine.Object.FindObjectsOfType(typeof(tk2dTextMesh)).Cast<tk2dTextMesh>())
				if (!string.IsNullOrEmpty(label.text))
					text.AppendLine("  " + label.name + ": " + label.text.Replace("\n", " "));
			return text.ToString();
		}
	}
}
