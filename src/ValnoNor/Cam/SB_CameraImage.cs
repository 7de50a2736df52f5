using System.IO;
using UnityEngine;

namespace ValnoNor.Cam
{
	/// <summary>
	/// Shows a saved photo on its object's renderer. Photos are kept as PNG files in the app's data
	/// folder, by name (e.g. "custom1", the photo of profile 1).
	/// </summary>
	public class SB_CameraImage : MonoBehaviour
	{
		//////////////// VARIABLES ////////////////
		private int _width;
		private int _height;

		//////////////// PUBLIC METHODS ////////////////
		/// <summary>
		/// The file a photo of that name is kept in.
		/// </summary>
		public static string GetImagePath(string imageName)
		{
			return Path.Combine(Application.persistentDataPath, imageName + ".png");
		}

		/// <summary>
		/// The saved photo of that name, or null when there is none.
		/// </summary>
		public static Texture2D LoadTexture(string imageName)
		{
			string path = GetImagePath(imageName);
			if (!File.Exists(path)) return null;

			Texture2D texture = new Texture2D(2, 2);
			texture.LoadImage(File.ReadAllBytes(path));
			return texture;
		}

		/// <summary>
		/// Sets the size, in units, that photos are shown at.
		/// </summary>
		public void SetupImageLoader(int width, int height)
		{
			_width = width;
			_height = height;
			transform.localScale = new Vector3(_width, _height, 1.0f);
		}

		/// <summary>
		/// Shows the saved photo of that name; with none, nothing is shown.
		/// </summary>
		public void LoadImage(string imageName)
		{
			renderer.material.mainTexture = LoadTexture(imageName);
		}
	}
}
