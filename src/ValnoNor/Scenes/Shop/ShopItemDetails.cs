using UnityEngine;
using UnityEngine.UI;
using ValnoNor.Controls;
using ValnoNor.InAppPurchasing.Shop;

namespace ValnoNor.Scenes.Shop
{
	/// <summary>
	/// The shop's details panel for one store item: its title and description in the children "title" and
	/// "description", and its cost on "buy_btn".
	/// </summary>
	public class ShopItemDetails : MonoBehaviour
	{
		private SB_IAPItem _currentItem;

		/// <summary>
		/// The item shown; null until one is.
		/// </summary>
		public SB_IAPItem currentItem
		{
			get { return _currentItem; }
		}

		public void SetupProductDetails(SB_IAPItem item)
		{
			_currentItem = item;
			transform.Find("title").GetComponent<Text>().text = item.title;
			transform.Find("description").GetComponent<Text>().text = item.description;
			transform.Find("buy_btn").GetComponent<SB_Button>().label = item.cost;
		}
	}
}
