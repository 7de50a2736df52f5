// Stand-in for 2D Toolkit's tk2dSystem (the sprite collection platform settings): the build runs on the "2x" platform.

/// <summary>
/// Sprite collection platform in use ("1x", "2x" or "4x").
/// </summary>
public static class tk2dSystem
{
	private static string _currentPlatform = "2x";

	public static string CurrentPlatform
	{
		get { return _currentPlatform; }
	}
}
