using UnityEngine;

namespace ValnoNor.Cam
{
	/// <summary>
	/// The game camera's settings: the zoom the scenes are laid out for and the screen's aspect ratio.
	/// </summary>
	public static class SB_GameCamera
	{
		public const float RATIO_3x2 = 3f / 2f;
		public const float RATIO_4x3 = 4f / 3f;

		public static float defaultZoom = 1f;

		public static float Ratio = (float)Screen.width / Screen.height;
	}
}
