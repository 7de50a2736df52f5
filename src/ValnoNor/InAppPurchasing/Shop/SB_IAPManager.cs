using System.IO;
using System.Xml;
using UnityEngine;

namespace ValnoNor.InAppPurchasing.Shop
{
	/// <summary>
	/// The shop's items and settings, read on first use from the shop configuration file that ships
	/// with the app (StreamingAssets/shop_config.xml): a root &lt;shop newItemsVersion="N"&gt; holding
	/// one &lt;item&gt; a shop item. Without the file ShopConfig is null and the shop has no items.
	/// </summary>
	public class SB_IAPManager
	{
		//////////////// CONSTS ////////////////
		public const string SHOP_CONFIG_FILE = "shop_config.xml";

		//////////////// VARIABLES ////////////////
		private static SB_IAPManager _instance;

		private SB_ShopConfig _shopConfig;
		private XmlNodeList _itemNodes;

		public static SB_IAPManager instance
		{
			get
			{
				if (_instance == null)
				{
					_instance = new SB_IAPManager();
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
			return _itemNodes == null ? 0 : _itemNodes.Count;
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

			_itemNodes = xml.DocumentElement.SelectNodes("item");
		}
	}
}
