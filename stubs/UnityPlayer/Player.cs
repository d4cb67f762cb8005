// Stand-in for the Unity player: loads the entry scene, runs frames and plays the user's hand and eyes (tap, type, back, show,
// link: a link followed in a webview's page) and the device's push plugin (push).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using PriroVio;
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
		// NAME#N (or A/NAME#N) is the N-th of them as show lists them.
		public GameObject Find(string path)
		{
			var parts = path.Trim('/').Split('/');
			var all = UnityEngine.Object.FindObjectsOfType(typeof(GameObject)).Cast<GameObject>().ToArray();
			var last = parts[parts.Length - 1];
			int hash = last.LastIndexOf('#'), n;
			if (hash < 0 || !int.TryParse(last.Substring(hash + 1), out n))
				return all.LastOrDefault(candidate => Matches(candidate.transform, parts));
			parts[parts.Length - 1] = last.Substring(0, hash);
			return TopPopupFirst(all).Where(candidate => Matches(candidate.transform, parts)).ElementAtOrDefault(n - 1);
		}

		// The objects of the popup on top first, then those of the popups under it, then the scene's, each in the order made.
		static IEnumerable<GameObject> TopPopupFirst(GameObject[] all)
		{
			var popups = all.Where(IsPopup).Reverse().ToList();
			return all.OrderBy(gameObject =>
			{
				for (var transform = gameObject.transform; transform != null; transform = transform.parent)
					if (popups.Contains(transform.gameObject))
						return popups.IndexOf(transform.gameObject);
				return popups.Count;
			});
		}

		static bool Matches(Transform transform, string[] parts)
		{
			for (int i = parts.Length - 1; i >= 0; i--, transform = transform.parent)
				if (transform == null || transform.name != parts[i])
					return false;
			return true;
		}

		// Presses and releases the mouse over the object, as a finger would, at that fraction of its width and height (a
		// slider takes its value from where the finger lands).
		public bool Tap(string path, float x = 0.5f, float y = 0.5f)
		{
			var target = Find(path);
			if (target == null || Camera.main == null)
				return false;
			var renderer = target.GetComponent<Renderer>();
			var point = Camera.main.WorldToScreenPoint(renderer != null
				? renderer.bounds.min + Vector3.Scale(renderer.bounds.size, new Vector3(x, y, 0.5f)) : target.transform.position);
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
			Input.TypeText(text.Replace("\\n", "\n").Replace("\\b", "\b"));
			Frame();
		}

		public void Back()
		{
			Input.PressKey(KeyCode.Escape);
			Frame();
		}

		// A received push notification, handed to the game as the device's push plugin hands it.
		public void Push(string json)
		{
			VelteVioController.Instance.PushController.NotifyPushMessage(new PSMessage<PushMessage>(json));
			Frame();
		}

		// The user follows a uniwebview:// link in the webview on screen, the last opened; tells whether one was on screen.
		public bool FollowLink(string link)
		{
			var webView = UnityEngine.Object.FindObjectsOfType(typeof(UniWebView)).Cast<UniWebView>().LastOrDefault(view => view.IsShowing);
			if (webView == null)
				return false;
			webView.FollowLink(link);
			Frame();
			return true;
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

		// Takes taps: a widget, or a widget container other than a popup (a toast), with touch handlers of its own.
		static bool IsTouchable(GameObject gameObject)
		{
			return gameObject.GetComponents<MonoBehaviour>().Any(c => !IsA(c.GetType(), "TaldaRio.Popup")
				&& (IsA(c.GetType(), "TaldaRio.Widget") || IsA(c.GetType(), "TaldaRio.WidgetContainer"))
				&& c.GetType().GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).Any(m => m.Name.StartsWith("OnTouch")
					&& m.DeclaringType.FullName != "TaldaRio.Widget" && m.DeclaringType.FullName != "TaldaRio.WidgetContainer"));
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
			// Where names repeat, NAME#N (as tap takes it) and the button's label.
			var buttons = TopPopupFirst(all).Where(IsTouchable).ToList();
			text.AppendLine("buttons: " + string.Join(", ", buttons.Select(button =>
			{
				var same = buttons.Where(other => other.name == button.name).ToList();
				var label = button.GetComponentInChildren<tk2dTextMesh>();
				return same.Count == 1 ? button.name : button.name + "#" + (same.IndexOf(button) + 1)
					+ (label != null && !string.IsNullOrEmpty(label.text) ? " (" + label.text.Replace("\n", " ") + ")" : "");
			})));
			return text.ToString();
		}
	}
}
