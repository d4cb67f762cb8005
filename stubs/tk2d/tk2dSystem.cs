// Stand-in for 2D Toolkit: tk2dSystem (one asset platform, the 1x one).
public static class tk2dSystem
{
	public static string CurrentPlatform => "1x";
}
