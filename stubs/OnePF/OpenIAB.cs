// Stand-in for OpenIAB's OnePF.OpenIAB (in-app billing through the device's app store). The store's products and
// prices are the catalogue file OnePF/products.xml beside the program. No payment can be made here: every purchase
// is refused as unpaid, unless a test's own call (MarkBought) has recorded the SKU as bought for this device's
// account (its data folder). The answers come through OpenIABEventManager.
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using UnityEngine;

namespace OnePF
{
	public static class OpenIAB
	{
		/// <summary>
		/// The store's code for a purchase that went wrong (BILLING_RESPONSE_RESULT_ERROR).
		/// </summary>
		private const int BILLING_RESPONSE_RESULT_ERROR = 6;
		private const string CATALOGUE_FILE = "OnePF/products.xml";

		// The SKUs bought, by the data folder they were bought for.
		private static Dictionary<string, HashSet<string>> _bought = new Dictionary<string, HashSet<string>>();

		private static HashSet<string> Bought
		{
			get
			{
				HashSet<string> bought;
				if (!_bought.TryGetValue(Application.persistentDataPath, out bought))
				{
					bought = new HashSet<string>();
					_bought[Application.persistentDataPath] = bought;
				}
				return bought;
			}
		}

		/// <summary>
		/// Answers with the details of the asked SKUs that the store sells, and the purchases the account owns.
		/// </summary>
		public static void queryInventory(string[] skus)
		{
			Inventory inventory = new Inventory();
			XmlDocument catalogue = new XmlDocument();
			catalogue.Load(Path.Combine(Application.dataPath, CATALOGUE_FILE));
			foreach (string sku in skus)
			{
				XmlElement product = (XmlElement)catalogue.DocumentElement.SelectSingleNode("product[@sku='" + sku + "']");
				if (product != null) inventory.AddSkuDetails(sku, new SkuDetails(product.GetAttribute("price")));
				if (Bought.Contains(sku)) inventory.AddPurchase(new Purchase(sku));
			}
			OpenIABEventManager.QueryInventorySucceeded(inventory);
		}

		/// <summary>
		/// Refused as unpaid unless the SKU was recorded as bought.
		/// </summary>
		public static void purchaseProduct(string sku, string developerPayload = "")
		{
			if (Bought.Contains(sku)) OpenIABEventManager.PurchaseSucceeded(new Purchase(sku));
			else OpenIABEventManager.PurchaseFailed(BILLING_RESPONSE_RESULT_ERROR, "Purchase of " + sku + " refused: no payment was made");
		}

		/// <summary>
		/// Reports each SKU the account owns, then the end of the restore.
		/// </summary>
		public static void restoreTransactions()
		{
			foreach (string sku in Bought) OpenIABEventManager.TransactionRestored(sku);
			OpenIABEventManager.RestoreSucceeded();
		}

		/// <summary>
		/// For tests only: records sku as bought and paid for the current data folder's account.
		/// </summary>
		public static void MarkBought(string sku)
		{
			Bought.Add(sku);
		}
	}
}
