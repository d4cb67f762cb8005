// Stand-in for the Unity engine: UnityEngine.Time, real time scaled by timeScale, advanced once per frame by PlayerLoop.
using System.Diagnostics;

namespace UnityEngine
{
	public static class Time
	{
		static readonly Stopwatch clock = Stopwatch.StartNew();
		static float lastFrame;

		public static float time { get; private set; }
		public static float deltaTime { get; private set; }
		public static float unscaledDeltaTime { get; private set; }
		public static float timeScale { get; set; } = 1;
		public static int frameCount { get; private set; }
		public static float realtimeSinceStartup => (float)clock.Elapsed.TotalSeconds;

		// Unity caps a frame's delta at a third of a second.
		internal static void BeginFrame()
		{
			float now = realtimeSinceStartup;
			unscaledDeltaTime = frameCount == 0 ? 0 : Mathf.Min(now - lastFrame, 1 / 3f);
			lastFrame = now;
			deltaTime = unscaledDeltaTime * timeScale;
			time += deltaTime;
			frameCount++;
		}
	}
}
