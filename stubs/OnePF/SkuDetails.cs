// Stand-in for OpenIAB's OnePF.SkuDetails (the store's details of one product): it holds the price the store gives.

namespace OnePF
{
	/// <summary>
	/// Store details of one SKU.
	/// </summary>
	public class SkuDetails
	{
		private string _price;

		internal SkuDetails(string price)
		{
			_price = price;
		}

		/// <summary>
		/// The price as the store formats it.
		/// </summary>
		public string Price
		{
			get { return _price; }
		}
	}
}
