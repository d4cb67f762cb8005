// Stand-in for the Unity engine: UnityEngine.Input, played through the simulation calls (one queued mouse event per frame).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public struct Touch
	{
		public TouchPhase phase { get; set; }
		public Vector2 position { get; set; }
	}

	public static class Input
	{
		static readonly Queue<Vector3?> mouseEvents = new Queue<Vector3?>();
		static readonly List<KeyCode> keysPressed = new List<KeyCode>();
		static KeyCode[] keysDown = new KeyCode[0];
		static string typed = "";
		static bool mouseHeld, mouseDown, mouseUp;

		public static Vector3 mousePosition { get; private set; }
		public static string inputString { get; private set; } = "";
		public static int touchCount => 0;

		public static bool GetMouseButton(int button) => button == 0 && mouseHeld;
		public static bool GetMouseButtonDown(int button) => button == 0 && mouseDown;
		public static bool GetMouseButtonUp(int button) => button == 0 && mouseUp;
		public static bool GetKeyDown(KeyCode key) => Array.IndexOf(keysDown, key) >= 0;

		public static Touch GetTouch(int index) => throw new ArgumentException("Index out of bounds.");

		// Left button goes down over a screen point (pixels, origin bottom left) in the next frame.
		public static void PressMouse(Vector2 screenPoint) => mouseEvents.Enqueue(new Vector3(screenPoint.x, screenPoint.y, 0));

		// Left button comes up in the frame after the press.
		public static void ReleaseMouse() => mouseEvents.Enqueue(null);

		// The key is down for the next frame only.
		public static void PressKey(KeyCode key) => keysPressed.Add(key);

		// The text arrives in inputString in the next frame ("\b" erases, "\n" confirms, as in Unity).
		public static void TypeText(string text) => typed += text;

		internal static void Reset()
		{
			mouseEvents.Clear();
			keysPressed.Clear();
			keysDown = new KeyCode[0];
			typed = inputString = "";
			mouseHeld = mouseDown = mouseUp = false;
		}

		internal static void BeginFrame()
		{
			mouseDown = mouseUp = false;
			if (mouseEvents.Count > 0)
			{
				var press = mouseEvents.Dequeue();
				if (press.HasValue)
				{
					mousePosition = press.Value;
					mouseDown = mouseHeld = true;
				}
				else if (mouseHeld)
					mouseUp = !(mouseHeld = false);
			}
			keysDown = keysPressed.ToArray();
			keysPressed.Clear();
			inputString = typed;
			typed = "";
		}
	}
}
