// Stand-in for 2D Toolkit's tk2dCamera (the 2D camera): it sits on Camera.main and agrees with it: a fixed screen,
// world (0,0) at the screen centre and one unit a pixel at zoom 1.
using UnityEngine;

/// <summary>
/// The tk2d camera of the scene.
/// </summary>
public class tk2dCamera : MonoBehaviour
{
	private static tk2dCamera _instance;

	/// <summary>
	/// The resolution the scenes were laid out for, the same as the screen's.
	/// </summary>
	public int nativeResolutionWidth = 1024;
	public int nativeResolutionHeight = 768;

	private float _zoomFactor = 1f;

	/// <summary>
	/// The tk2dCamera on the main camera, added the first time it is asked for.
	/// </summary>
	public static tk2dCamera Instance
	{
		get
		{
			if (_instance == null)
			{
				_instance = Camera.main.GetComponent<tk2dCamera>();
			}
			return _instance;
		}
	}

	/// <summary>
	/// Zoom above 1 shows less of the world.
	/// </summary>
	public float ZoomFactor
	{
		get { return _zoomFactor; }
	}

	/// <summary>
	/// The part of the world the screen shows, relative to the camera: the screen size divided by the zoom, centred on 0.
	/// </summary>
	public Rect ScreenExtents
	{
		get
		{
			float width = Screen.width / _zoomFactor;
			float height = Screen.height / _zoomFactor;
			return new Rect(-width / 2f, -height / 2f, width, height);
		}
	}
}
