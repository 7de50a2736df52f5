// Stand-in for OpenIAB's OnePF.Purchase (the store's record of one purchase): it holds the SKU bought.

namespace OnePF
{
	/// <summary>
	/// One purchase the account owns.
	/// </summary>
	public class Purchase
	{
		private string _sku;

		internal Purchase(string sku)
		{
			_sku = sku;
		}

		public string Sku
		{
			get { return _sku; }
		}
	}
}
