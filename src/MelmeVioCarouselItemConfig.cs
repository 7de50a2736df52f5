/// <summary>
/// Per-item carousel settings with defaults: scale 1, resizing on, no next scene.
/// </summary>
public class MelmeVioCarouselItemConfig
{
	public bool forceScaleInCarousel = false;
	public bool resizeToCarouselHeight = true;
	public float scale = 1;
	public string nextSceneName = string.Empty;
	
	public MelmeVioCarouselItemConfig()
	{
	}
}
