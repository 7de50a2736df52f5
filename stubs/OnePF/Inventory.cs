// Stand-in for OpenIAB's OnePF.Inventory (the answer to an inventory query): it holds the store details of the SKUs
// that the query asked for and the purchases the account owns.
using System.Collections.Generic;

namespace OnePF
{
	/// <summary>
	/// SKU details and purchases by SKU.
	/// </summary>
	public class Inventory
	{
		private Dictionary<string, SkuDetails> _skuDetails = new Dictionary<string, SkuDetails>();
		private Dictionary<string, Purchase> _purchases = new Dictionary<string, Purchase>();

		internal void AddSkuDetails(string sku, SkuDetails details)
		{
			_skuDetails[sku] = details;
		}

		internal void AddPurchase(Purchase purchase)
		{
			_purchases[purchase.Sku] = purchase;
		}

		public bool HasDetails(string sku)
		{
			return _skuDetails.ContainsKey(sku);
		}

		/// <summary>
		/// The details of sku, or null when the query did not return it.
		/// </summary>
		public SkuDetails GetSkuDetails(string sku)
		{
			SkuDetails details;
			return _skuDetails.TryGetValue(sku, out details) ? details : null;
		}

		/// <summary>
		/// Whether the account owns sku.
		/// </summary>
		public bool HasPurchase(string sku)
		{
			return _purchases.ContainsKey(sku);
		}
	}
}
