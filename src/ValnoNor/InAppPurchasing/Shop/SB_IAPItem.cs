namespace ValnoNor.InAppPurchasing.Shop
{
	/// <summary>
	/// One shop item: a product of the app store (sku). The shop configuration says whether it is enabled
	/// (offered); the store says whether it sells it (availableInStore) and whether the account owns it
	/// (purchased).
	/// </summary>
	public class SB_IAPItem
	{
		//////////////// VARIABLES ////////////////
		public string sku;
		public bool enabled;
		public bool availableInStore;
		public bool purchased;
	}
}
