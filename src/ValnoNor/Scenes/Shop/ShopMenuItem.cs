using UnityEngine.UI;
using ValnoNor.InAppPurchasing.Shop;
using ValnoNor.UI.SwipeMenu;

namespace ValnoNor.Scenes.Shop
{
	/// <summary>
	/// A shop tile: a store item (its title and cost) or a pack on the device (its name). The texts show in the
	/// children "title" and "cost".
	/// </summary>
	public class ShopMenuItem : SwipeMenuItem
	{
		private SB_IAPItem _iapItemData;
		private SB_PackItem _packItemData;

		public SB_IAPItem iapItemData
		{
			get { return _iapItemData; }
		}

		public SB_PackItem packItemData
		{
			get { return _packItemData; }
		}

		public void SetupIAPItem(SB_IAPItem item)
		{
			_iapItemData = item;
			id = item.sku;
			SetTexts(item.title, item.cost);
		}

		public void SetupPackItem(SB_PackItem item)
		{
			_packItemData = item;
			id = item.id;
			SetTexts(item.name, string.Empty);
		}

		private void SetTexts(string title, string cost)
		{
			transform.Find("title").GetComponent<Text>().text = title;
			transform.Find("cost").GetComponent<Text>().text = cost;
		}

		protected override void OnDestroy()
		{
			_iapItemData = null;
			_packItemData = null;

			base.OnDestroy();
		}
	}
}
