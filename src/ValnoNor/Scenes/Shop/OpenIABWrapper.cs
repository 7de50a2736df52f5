using System;
using OnePF;
using ValnoNor.InAppPurchasing.Shop;

namespace ValnoNor.Scenes.Shop
{
	/// <summary>
	/// The shop's link to the app store through OpenIAB: it asks for the inventory of the shop's SKUs, buys and
	/// restores, hands what the store answers on to SB_IAPManager, and reports to the scene through its actions.
	/// Dispose stops listening to the store.
	/// </summary>
	public class OpenIABWrapper
	{
		//////////////// CONSTS ////////////////
		// the store's error codes
		public const int ITEM_ALREADY_OWNED = 7;
		public const int USER_CANCELLED = -1005;

		//////////////// ACTIONS ////////////////
		public Action OnInventoryReady;
		public Action<string> OnPurchaseSuccess;
		public Action OnItemAlreadyBought;
		public Action OnPurchaseCancelled;
		/// <summary>
		/// The store's message.
		/// </summary>
		public Action<string> OnPurchaseFailed;
		public Action OnRestoreSuccess;

		//////////////// VARIABLES ////////////////
		private Inventory _inventory;
		private string _purchaseSku;

		public OpenIABWrapper()
		{
			OpenIABEventManager.queryInventorySucceededEvent += QueryInventorySucceeded;
			OpenIABEventManager.purchaseSucceededEvent += PurchaseSucceeded;
			OpenIABEventManager.purchaseFailedEvent += PurchaseFailed;
			OpenIABEventManager.transactionRestoredEvent += TransactionRestored;
			OpenIABEventManager.restoreSucceededEvent += RestoreSucceeded;
		}

		/// <summary>
		/// The store's last answer to QueryInventory; null until it has answered.
		/// </summary>
		public Inventory Inventory
		{
			get { return _inventory; }
		}

		//////////////// PUBLIC METHODS ////////////////
		public void QueryInventory()
		{
			OpenIAB.queryInventory(SB_IAPManager.instance.GetSkus());
		}

		public void PurchaseProduct(string sku)
		{
			_purchaseSku = sku;
			OpenIAB.purchaseProduct(sku);
		}

		public void RestoreTransactions()
		{
			OpenIAB.restoreTransactions();
		}

		public void Dispose()
		{
			OpenIABEventManager.queryInventorySucceededEvent -= QueryInventorySucceeded;
			OpenIABEventManager.purchaseSucceededEvent -= PurchaseSucceeded;
			OpenIABEventManager.purchaseFailedEvent -= PurchaseFailed;
			OpenIABEventManager.transactionRestoredEvent -= TransactionRestored;
			OpenIABEventManager.restoreSucceededEvent -= RestoreSucceeded;
		}

		//////////////// CALLBACK METHODS ////////////////
		private void QueryInventorySucceeded(Inventory inventory)
		{
			_inventory = inventory;
			SB_IAPManager.instance.UpdateFromInventory(inventory);
			if (OnInventoryReady != null) OnInventoryReady();
		}

		private void PurchaseSucceeded(Purchase purchase)
		{
			SB_IAPManager.instance.SetPurchased(purchase.Sku);
			if (OnPurchaseSuccess != null) OnPurchaseSuccess(purchase.Sku);
		}

		/// <summary>
		/// An item the store says is owned already counts as bought.
		/// </summary>
		private void PurchaseFailed(int errorCode, string message)
		{
			if (errorCode == ITEM_ALREADY_OWNED)
			{
				SB_IAPManager.instance.SetPurchased(_purchaseSku);
				if (OnItemAlreadyBought != null) OnItemAlreadyBought();
			}
			else if (errorCode == USER_CANCELLED)
			{
				if (OnPurchaseCancelled != null) OnPurchaseCancelled();
			}
			else if (OnPurchaseFailed != null) OnPurchaseFailed(message);
		}

		private void TransactionRestored(string sku)
		{
			SB_IAPManager.instance.SetPurchased(sku);
		}

		private void RestoreSucceeded()
		{
			if (OnRestoreSuccess != null) OnRestoreSuccess();
		}
	}
}
