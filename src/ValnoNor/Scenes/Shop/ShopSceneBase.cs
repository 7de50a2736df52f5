using System.Collections.Generic;
using ValnoNor.Base;
using ValnoNor.Data;
using ValnoNor.InAppPurchasing.Local;
using ValnoNor.InAppPurchasing.Shop;
using ValnoNor.Popups;
using ValnoNor.Utils;

namespace ValnoNor.Scenes.Shop
{
	/// <summary>
	/// Base of the shop scene. Once the scene has started it asks the store for its inventory and calls
	/// OnIAPListReady when the answer is in (a later answer calls UpdateMenu). It buys through the store (BuyItem),
	/// restores purchases, and downloads packs through a ShopScenePackDownloader on the scene; a failed download
	/// leaves the shop in SHOP_STATE_DOWNLOAD_FAILED with _failedPacks and an alert whose OK retries. The child
	/// "ShopInfoMessage" shows while the shop waits for the store or a download. Only the parents' area button of
	/// the UI controls shows.
	/// </summary>
	public class ShopSceneBase : SB_BaseScene
	{
		//////////////// CONSTS ////////////////
		// _shopState
		public const int SHOP_STATE_LOADING = 1;
		public const int SHOP_STATE_IDLE = 2;
		public const int SHOP_STATE_PURCHASING = 3;
		public const int SHOP_STATE_DOWNLOADING = 4;
		public const int SHOP_STATE_RESTORING = 5;
		public const int SHOP_STATE_DOWNLOAD_FAILED = 10;

		private const int ALERT_POPUP_TYPE = 8;
		private const string ALERT_POPUP_PREFAB = "Prefabs/SB_AlertPopup_Prefab";

		//////////////// VARIABLES ////////////////
		protected OpenIABWrapper _openIABWrapper;
		protected int _shopState;
		protected bool _shopInfoMessageVisible;
		/// <summary>
		/// The ids of the packs that the last download did not bring.
		/// </summary>
		protected KeyValueObject _failedPacks;

		private ShopScenePackDownloader _packDownloader;
		private List<string> _downloadingPacks = new List<string>();
		private SB_IAPItem _purchaseItem;
		private bool _iapListReady;

		//////////////// INIT METHODS ////////////////
		protected override void Start()
		{
			base.Start();

			_uiControls.ShowButtons(new List<string> { "ui_parents_area_btn" });

			_packDownloader = gameObject.AddComponent<ShopScenePackDownloader>();
			_packDownloader.OnDownloadComplete = OnDownloadComplete;

			_openIABWrapper = new OpenIABWrapper();
			_openIABWrapper.OnInventoryReady = OnInventoryReady;
			_openIABWrapper.OnPurchaseSuccess = PurchasedSuccess;
			_openIABWrapper.OnItemAlreadyBought = ItemAlreadyBought;
			_openIABWrapper.OnPurchaseCancelled = PurchaseCancelled;
			_openIABWrapper.OnPurchaseFailed = OnPurchaseFailed;
			_openIABWrapper.OnRestoreSuccess = RestoreSuccess;

			_shopState = SHOP_STATE_LOADING;
			ShowInfoMessage(true, Copy("loading"));
		}

		/// <summary>
		/// Asks the store once the scene's Start is done.
		/// </summary>
		protected override void Init()
		{
			base.Init();

			_openIABWrapper.QueryInventory();
		}

		//////////////// STORE ////////////////
		/// <summary>
		/// The store's inventory is in and SB_IAPManager's items are up to date.
		/// </summary>
		protected virtual void OnIAPListReady()
		{
			_shopState = SHOP_STATE_IDLE;
		}

		/// <summary>
		/// Shows the items again after a change of what is owned or on the device.
		/// </summary>
		protected virtual void UpdateMenu()
		{
		}

		protected virtual void BuyItem(SB_IAPItem item)
		{
			_purchaseItem = item;
			StartPurchase();
		}

		protected virtual void StartPurchase()
		{
			_shopState = SHOP_STATE_PURCHASING;
			ShowInfoMessage(true, Copy("purchasing"));
			_openIABWrapper.PurchaseProduct(_purchaseItem.sku);
		}

		protected virtual void PurchasedSuccess(string sku)
		{
			_shopState = SHOP_STATE_IDLE;
			ShowInfoMessage(false, string.Empty);
		}

		protected virtual void ItemAlreadyBought()
		{
			_shopState = SHOP_STATE_IDLE;
		}

		protected virtual void PurchaseCancelled()
		{
			_shopState = SHOP_STATE_IDLE;
			ShowInfoMessage(false, string.Empty);
		}

		protected virtual void RestorePurchases()
		{
			_shopState = SHOP_STATE_RESTORING;
			ShowInfoMessage(true, Copy("restoring"));
			_openIABWrapper.RestoreTransactions();
		}

		protected virtual void RestoreSuccess()
		{
			_shopState = SHOP_STATE_IDLE;
			ShowInfoMessage(false, string.Empty);
			UpdateMenu();
		}

		//////////////// DOWNLOADS ////////////////
		protected void DownloadPack(string packId)
		{
			_shopState = SHOP_STATE_DOWNLOADING;
			ShowInfoMessage(true, Copy("downloading"));
			_downloadingPacks.Add(packId);
			_packDownloader.DownloadPack(packId);
		}

		/// <summary>
		/// Every pack asked for is on the device.
		/// </summary>
		protected virtual void PackDownloadSuccess()
		{
		}

		//////////////// MESSAGES ////////////////
		/// <summary>
		/// Shows or hides the child "ShopInfoMessage" with the message.
		/// </summary>
		protected void ShowInfoMessage(bool show, string message)
		{
			ShopInfoMessage infoMessage = transform.Find("ShopInfoMessage").GetComponent<ShopInfoMessage>();
			infoMessage.gameObject.SetActive(show);
			infoMessage.SetText(message);
			_shopInfoMessageVisible = show;
		}

		/// <summary>
		/// An alert with OK, and cancel when showCancel; they report optionOK and optionClose.
		/// </summary>
		protected void ShowAlertPopup(string title, string body, bool showCancel)
		{
			ShowPopup(ALERT_POPUP_TYPE, new SB_AlertPopupVO(ALERT_POPUP_TYPE, ALERT_POPUP_PREFAB, title, body, showCancel));
		}

		private string Copy(string id)
		{
			return SB_Utils.GetNodeValueFromConfigXML("config/copy/shop/text", id, "id");
		}

		//////////////// CALLBACK METHODS ////////////////
		/// <summary>
		/// The first answer builds the shop; a later one (a new query) shows it again.
		/// </summary>
		private void OnInventoryReady()
		{
			if (_iapListReady)
			{
				UpdateMenu();
				return;
			}
			_iapListReady = true;
			OnIAPListReady();
		}

		private void OnPurchaseFailed(string message)
		{
			_shopState = SHOP_STATE_IDLE;
			ShowInfoMessage(false, string.Empty);
			ShowAlertPopup(Copy("purchase_failed"), message, false);
		}

		private void OnDownloadComplete(bool success, string errors, string packId)
		{
			ShowInfoMessage(false, string.Empty);
			SB_IAPManager.instance.CheckDownloads();

			_failedPacks = new KeyValueObject();
			foreach (string id in _downloadingPacks)
			{
				if (!SB_LocalPackManager.instance.HasPackXML(id)) _failedPacks.SetKeyValue(id, true);
			}
			_downloadingPacks.Clear();

			if (success)
			{
				_shopState = SHOP_STATE_IDLE;
				PackDownloadSuccess();
			}
			else
			{
				_shopState = SHOP_STATE_DOWNLOAD_FAILED;
				ShowAlertPopup(Copy("download_failed"), errors, true);
			}
		}

		//////////////// DESTROY ////////////////
		protected override void OnDestroy()
		{
			if (_openIABWrapper != null) _openIABWrapper.Dispose();
			_openIABWrapper = null;

			base.OnDestroy();
		}
	}
}
