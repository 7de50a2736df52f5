namespace ValnoNor
{
	/// <summary>
	/// The stores a build is made for; the number is sent to web pages as the "pl" parameter.
	/// </summary>
	public enum SB_BuildPlatforms
	{
		iOS,
		GooglePlay,
		Amazon,
		Samsung
	}
}
