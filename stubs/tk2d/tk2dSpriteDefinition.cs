// Stand-in for 2D Toolkit's tk2dSpriteDefinition (one sprite of a sprite collection); here it only names the sprite.

/// <summary>
/// The sprite a tk2d sprite shows.
/// </summary>
public class tk2dSpriteDefinition
{
	public string name;
}
