// Stand-in for the Unity engine: UnityEngine.Screen, a 1280x720 landscape screen.
namespace UnityEngine
{
	public static class Screen
	{
		public static int width => 1280;
		public static int height => 720;
		public static float dpi => 160;
	}
}
