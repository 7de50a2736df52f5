using System.Collections.Generic;
using System.IO;
using System.Xml;
using OnePF;
using UnityEngine;
using ValnoNor.InAppPurchasing.Local;

namespace ValnoNor.InAppPurchasing.Shop
{
	/// <summary>
	/// The shop's items and settings, read on first use from the shop configuration file that ships
	/// with the app (StreamingAssets/shop_config.xml): a root &lt;shop newItemsVersion="N"&gt; holding
	/// one &lt;item sku=".." type="0" enabled="true|false" free="true|false" packs="id,id" title=".." description=".."/&gt;
	/// an item. Without the file ShopConfig is null and the shop has no items. What the store sells and what the
	/// account owns come from the store's inventory (UpdateFromInventory, SetPurchased); nothing else makes an item
	/// owned but a free item whose packs are on the device.
	/// </summary>
	public class SB_IAPManager
	{
		//////////////// CONSTS ////////////////
		public const string SHOP_CONFIG_FILE = "shop_config.xml";

		//////////////// VARIABLES ////////////////
		private static SB_IAPManager _instance;

		private string _dataPath;
		private SB_ShopConfig _shopConfig;
		private List<SB_IAPItem> _items = new List<SB_IAPItem>();

		public static SB_IAPManager instance
		{
			get
			{
				// A new data folder (a test's) is another device: a new manager.
				if (_instance == null || _instance._dataPath != Application.persistentDataPath)
				{
					_instance = new SB_IAPManager();
					_instance._dataPath = Application.persistentDataPath;
					_instance.LoadShopConfig();
				}
				return _instance;
			}
		}

		public SB_ShopConfig ShopConfig
		{
			get { return _shopConfig; }
		}

		//////////////// PUBLIC METHODS ////////////////
		public int IAPItemCount()
		{
			return _items.Count;
		}

		public SB_IAPItem GetIAPItemAtIndex(int index)
		{
			return _items[index];
		}

		/// <summary>
		/// The item with that SKU, or null.
		/// </summary>
		public SB_IAPItem GetIAPItemWithSku(string sku)
		{
			return _items.Find(item => item.sku == sku);
		}

		/// <summary>
		/// The SKUs of every item, for the inventory query.
		/// </summary>
		public string[] GetSkus()
		{
			return _items.ConvertAll(item => item.sku).ToArray();
		}

		/// <summary>
		/// Takes up the store's answer: the items it sells and those the account owns.
		/// </summary>
		public void UpdateFromInventory(Inventory inventory)
		{
			foreach (SB_IAPItem item in _items)
			{
				item.availableInStore = inventory.HasDetails(item.sku);
				item.purchased = inventory.HasPurchase(item.sku);
			}
			CheckDownloads();
		}

		/// <summary>
		/// The store reports the SKU as bought.
		/// </summary>
		public void SetPurchased(string sku)
		{
			SB_IAPItem item = GetIAPItemWithSku(sku);
			if (item != null) item.purchased = true;
			CheckDownloads();
		}

		/// <summary>
		/// Sets toDownload from the packs on the device: an owned or free item with a pack missing is to download.
		/// A free item with all its packs on the device is owned.
		/// </summary>
		public void CheckDownloads()
		{
			foreach (SB_IAPItem item in _items)
			{
				bool installed = item.packIDs.TrueForAll(packId => SB_LocalPackManager.instance.HasPackXML(packId));
				if (item.isFree && installed) item.purchased = true;
				item.toDownload = (item.purchased || item.isFree) && !installed;
			}
		}

		//////////////// PRIVATE METHODS ////////////////
		private void LoadShopConfig()
		{
			string file = Path.Combine(Application.streamingAssetsPath, SHOP_CONFIG_FILE);
			if (!File.Exists(file))
			{
				Debug.LogWarning("SB_IAPManager: no shop configuration at " + file);
				return;
			}

			XmlDocument xml = new XmlDocument();
			xml.Load(file);

			_shopConfig = new SB_ShopConfig();
			_shopConfig.NewItemsVersion = int.Parse(xml.DocumentElement.GetAttribute("newItemsVersion"));

			foreach (XmlElement node in xml.DocumentElement.SelectNodes("item"))
			{
				SB_IAPItem item = new SB_IAPItem { sku = node.GetAttribute("sku") };
				item.type = int.Parse(node.GetAttribute("type"));
				item.enabled = node.GetAttribute("enabled") == "true";
				item.isFree = node.GetAttribute("free") == "true";
				item.packIDs.AddRange(node.GetAttribute("packs").Split(','));
				item.title = node.GetAttribute("title");
				item.description = node.GetAttribute("description");
				_items.Add(item);
			}
			CheckDownloads();
		}
	}
}
