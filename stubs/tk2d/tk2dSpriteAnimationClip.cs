// Stand-in for 2D Toolkit's tk2dSpriteAnimationClip (a sprite animation clip); here it only names the clip.

/// <summary>
/// The clip a tk2dSpriteAnimator plays.
/// </summary>
public class tk2dSpriteAnimationClip
{
	public string name;
}
