using UnityEngine;

namespace ValnoNor.Cam
{
	/// <summary>
	/// The device camera that a profile photo is taken with.
	/// </summary>
	public static class SB_Camera
	{
		/// <summary>
		/// Whether the device has a camera.
		/// </summary>
		public static bool CameraExists()
		{
			return WebCamTexture.devices.Length > 0;
		}
	}
}
