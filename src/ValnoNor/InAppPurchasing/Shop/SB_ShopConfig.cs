namespace ValnoNor.InAppPurchasing.Shop
{
	/// <summary>
	/// The shop's own settings, from the shop configuration file. NewItemsVersion goes up each time
	/// items are added to the shop: the title menu shows its new-items badge while it is higher than
	/// the version the player last saw.
	/// </summary>
	public class SB_ShopConfig
	{
		public int NewItemsVersion;

		public override string ToString()
		{
			return "NewItemsVersion: " + NewItemsVersion;
		}
	}
}
