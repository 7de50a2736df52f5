using System.Collections.Generic;

namespace ValnoNor.InAppPurchasing.Shop
{
	/// <summary>
	/// One shop item: a product of the app store (sku) that brings one or more content packs. The shop
	/// configuration gives its type, enabled, isFree, packIDs, title and description; the store's inventory gives
	/// availableInStore and purchased (see SB_IAPManager); toDownload follows from them and the packs on the device.
	/// The shop writes cost, the text its tile shows.
	/// </summary>
	public class SB_IAPItem
	{
		//////////////// VARIABLES ////////////////
		public string sku;
		/// <summary>
		/// 0: packs for sale or free; 1: listed in the store but not for sale (tapping it opens nothing).
		/// </summary>
		public int type;
		public string title = string.Empty;
		public string description = string.Empty;

		/// <summary>
		/// Offered in the shop at all.
		/// </summary>
		public bool enabled;
		/// <summary>
		/// The store sells it (it answered with the SKU's details).
		/// </summary>
		public bool availableInStore;
		/// <summary>
		/// Given away: it is downloaded without a purchase.
		/// </summary>
		public bool isFree;
		/// <summary>
		/// The account owns it: bought in the store, or free with its packs on the device.
		/// </summary>
		public bool purchased;
		/// <summary>
		/// Owned or free, with a pack not yet on the device.
		/// </summary>
		public bool toDownload;

		public List<string> packIDs = new List<string>();

		/// <summary>
		/// The price, "Free" or "Download", as the shop shows it.
		/// </summary>
		public string cost = string.Empty;
	}
}
