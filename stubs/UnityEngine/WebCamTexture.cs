// Stands in for the engine's device cameras (WebCamTexture and its device list). This machine has no camera, so the
// list is empty.

namespace UnityEngine
{
	/// <summary>
	/// A device camera.
	/// </summary>
	public struct WebCamDevice
	{
	}

	/// <summary>
	/// The texture a device camera draws into; here only its list of cameras.
	/// </summary>
	public class WebCamTexture : Texture
	{
		private static readonly WebCamDevice[] _devices = new WebCamDevice[0];

		/// <summary>
		/// The cameras the device has: none.
		/// </summary>
		public static WebCamDevice[] devices
		{
			get { return _devices; }
		}
	}
}
