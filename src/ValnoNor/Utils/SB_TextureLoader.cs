using System.Collections;
using System.IO;
using UnityEngine;
using ValnoNor.InAppPurchasing.Shop;

namespace ValnoNor.Utils
{
	/// <summary>
	/// Writes textures as PNG files and reads them back into a texture.
	/// </summary>
	public static class SB_TextureLoader
	{
		/// <summary>
		/// Writes the texture as a PNG file at fullPath, replacing any file there.
		/// </summary>
		public static void SaveTextureToFullPath(string fullPath, Texture2D tex)
		{
			File.WriteAllBytes(fullPath, tex.EncodeToPNG());
		}

		/// <summary>
		/// Writes the texture as a PNG file named name (no extension is added) in the colourin folder
		/// of the local assets, where Drawing looks for it.
		/// </summary>
		public static void SaveTexture(string name, Texture2D tex)
		{
			SaveTextureToFullPath(SB_ShopUtils.GetLocalAssetDirectoryPath() + "/colourin/" + name, tex);
		}

		/// <summary>
		/// Loads the image file at path into tex, which takes the image's size. A file that can't be
		/// read leaves tex as it was.
		/// </summary>
		public static IEnumerator LoadTexture(string path, Texture2D tex)
		{
			WWW www = new WWW("file://" + path);
			yield return www;

			if (string.IsNullOrEmpty(www.error)) tex.LoadImage(www.bytes);
			www.Dispose();
		}
	}
}
