using System.IO;
using UnityEngine;

namespace ValnoNor.InAppPurchasing.Shop
{
	/// <summary>
	/// Where the shop keeps its files under the app's data folder: the unpacked pack assets, and the cached shop images.
	/// </summary>
	public static class SB_ShopUtils
	{
		private const string LOCAL_ASSET_FOLDER = "assets";
		private const string LOCAL_SHOP_FOLDER = "shop";

		/// <summary>
		/// The folder that the assets of every installed pack are unpacked into (no trailing slash); an asset's
		/// assetName is a path under it.
		/// </summary>
		public static string GetLocalAssetDirectoryPath()
		{
			return Path.Combine(Application.persistentDataPath, LOCAL_ASSET_FOLDER);
		}

		/// <summary>
		/// Deletes the cached shop images (the "shop" folder under the data folder), so that they are fetched again.
		/// </summary>
		public static void DeleteLocalShopFiles()
		{
			string folder = Path.Combine(Application.persistentDataPath, LOCAL_SHOP_FOLDER);
			if (Directory.Exists(folder))
			{
				Directory.Delete(folder, true);
			}
		}
	}
}
