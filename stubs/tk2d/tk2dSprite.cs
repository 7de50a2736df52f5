// Stand-in for 2D Toolkit's tk2dSprite (the plain sprite renderer); everything it does is in tk2dBaseSprite.

/// <summary>
/// A tk2d sprite.
/// </summary>
public class tk2dSprite : tk2dBaseSprite
{
}
