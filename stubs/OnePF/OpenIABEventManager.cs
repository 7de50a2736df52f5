// Stand-in for OpenIAB's OnePF.OpenIABEventManager: the events through which the store answers OpenIAB's calls.
using System;

namespace OnePF
{
	/// <summary>
	/// The store's answers, raised by OpenIAB.
	/// </summary>
	public static class OpenIABEventManager
	{
		public static event Action<Inventory> queryInventorySucceededEvent;
		public static event Action<Purchase> purchaseSucceededEvent;
		/// <summary>
		/// The store's error code and message.
		/// </summary>
		public static event Action<int, string> purchaseFailedEvent;
		/// <summary>
		/// One owned SKU found again by a restore.
		/// </summary>
		public static event Action<string> transactionRestoredEvent;
		public static event Action restoreSucceededEvent;

		internal static void QueryInventorySucceeded(Inventory inventory)
		{
			if (queryInventorySucceededEvent != null) queryInventorySucceededEvent(inventory);
		}

		internal static void PurchaseSucceeded(Purchase purchase)
		{
			if (purchaseSucceededEvent != null) purchaseSucceededEvent(purchase);
		}

		internal static void PurchaseFailed(int errorCode, string message)
		{
			if (purchaseFailedEvent != null) purchaseFailedEvent(errorCode, message);
		}

		internal static void TransactionRestored(string sku)
		{
			if (transactionRestoredEvent != null) transactionRestoredEvent(sku);
		}

		internal static void RestoreSucceeded()
		{
			if (restoreSucceededEvent != null) restoreSucceededEvent();
		}
	}
}
