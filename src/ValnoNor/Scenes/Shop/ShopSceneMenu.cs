/*
 * Runs the shop screen's swipe menu. On start it reads title copy from the config XML, finds its
 * child UI nodes, moves the detail panel off-screen and clears cached shop images once their
 * stored expiry has passed. When the base class reports the product list is ready, it builds two
 * page sets: items still for sale or waiting to download, and downloaded packs. It then opens a
 * deep-linked page if the scene config names one and wires the menu's tap and page-set callbacks.
 * A tap either queues an item's packs for download or opens the detail panel, whose buy button
 * hands the item to the base purchase flow; purchase and download results hide the details and
 * rebuild both page sets.
 */
using ValnoNor.Base;
using ValnoNor.Controls;
using ValnoNor.Data;
using ValnoNor.InAppPurchasing.Local;
using ValnoNor.InAppPurchasing.Shop;
using ValnoNor.UI.SwipeMenu;
using ValnoNor.User;
using ValnoNor.Utils;
using OnePF;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;
using UnityEngine.UI;

namespace ValnoNor.Scenes.Shop
{
  public class ShopSceneMenu : ShopSceneBase
  {
    /// <summary>
    /// PlayerPrefs key under which StoreLoaded saves the shop config's NewItemsVersion once the
    /// store has loaded.
    /// </summary>
    private const string SHOP_LAST_SEEN_NEW_ITEMS_VERSION_KEY = "LastSeenNewItemsVersion";
    /// <summary>
    /// Page-set IDs passed to SwipeMenu.AddPageSet and switched on in HandleMenuPageSetChanged to
    /// pick the title and the empty-list message.
    /// </summary>
    public const int PAGESET_STORE = 0;
    public const int PAGESET_MY_PURCHASES = 1;
    /// <summary>
    /// Key looked up in SB_BaseScene.SCENE_CONFIG_OBJECT; its value is cast to int and used as the
    /// page index to open when the store loads.
    /// </summary>
    public const string KEY_MENU_DEEPLINK = "MenuDeeplinkToPage";
    private const string SHOP_IMAGE_CACHE_EXPIRY_KEY = "ShopImagesExpiryDate";
    private SwipeMenu _menu;
    private bool _menuRefreshRequired;
    private Text _shopMessageText;
    /// <summary>
    /// Lists of ShopMenuItem components, replaced on every rebuild; their Count decides whether the
    /// "no items available" message is shown.
    /// </summary>
    private ArrayList _storeItemsPageSet;
    private ArrayList _myPurchasedItemsPageSet;
    private SB_Button _restorePurchasesBtn;
    private ShopItemDetails _details;
    /// <summary>
    /// True while the detail panel is on-screen; OnBtnHandler uses it to send taps to the back and
    /// buy buttons instead of the restore button.
    /// </summary>
    private bool _detailsShowing;
    private SB_Button _detailBackBtn;
    private SB_Button _buyBtn;

    protected override void Start()
    {
      base.Start();
      Text titleLabel = transform.Find("title/label").GetComponent<Text>();
      string title = SB_Utils.GetNodeValueFromConfigXML("config/copy/shop/store/text", "title", "id");
      titleLabel.text = SB_Utils.SanitizeString(title);
      _menu = transform.Find("SwipeMenu").gameObject.GetComponent<SwipeMenu>();
      _shopMessageText = transform.Find("Message").GetComponent<Text>();
      _restorePurchasesBtn = transform.Find("restore_purchases_btn").GetComponent<SB_Button>();
      _restorePurchasesBtn.label = SB_Utils.GetNodeValueFromConfigXML("config/copy/shop/buttons/button", "shop_iap_restore", "id");
      ShowRestorePurchcasesButton(false);
      _details = transform.Find("ShopItemDetails").gameObject.GetComponent<ShopItemDetails>();
      // The panel is hidden by placing it 1000 units below the origin rather than deactivating it;
      // ShowDetails and HideDetails move it between 0 and -1000.
      _details.transform.position = new Vector2(0.0f, -1000f);
      _detailBackBtn = transform.Find("ShopItemDetails/shop_back_btn").GetComponent<SB_Button>();
      _buyBtn = transform.Find("ShopItemDetails/buy_btn").GetComponent<SB_Button>();
      // Runs before the product list arrives, so the expiry check happens before any menu item is
      // built.
      CheckCachedShopImages();
      // A profile that is already current is kept; only when none is set is the profile at index 0
      // selected.
      if (SB_UserProfileManager.instance.CurrentProfile != null)
        return;
      SB_UserProfileManager.instance.CurrentProfile = SB_UserProfileManager.instance.GetProfileVO(0);
    }

    public override void Pause(bool val)
    {
      base.Pause(val);
      // The null check covers a Pause call that arrives before Start has assigned _menu.
      if (_menu == null)
        return;
      _menu.Enable(!val);
    }

    protected override void Update()
    {
      // Checked every frame: the menu is frozen while any popup or the shop info message is
      // visible and resumes once both are gone.
      if (_menu != null)
      {
        if (_popupManager.CurrentPopupObject != null || _shopInfoMessageVisible)
          _menu.Paused = true;
        else if (_popupManager.CurrentPopupObject == null && !_shopInfoMessageVisible)
          _menu.Paused = false;
      }
      base.Update();
    }

    protected override void OnIAPListReady()
    {
      error("-- OnIAPListReady()");
      // The base class handles the product list first; the menu is built only afterwards from the
      // IAP manager's items.
      base.OnIAPListReady();
      StoreLoaded();
    }

    private void StoreLoaded()
    {
      error("-- StoreLoaded()");
      Debug.LogError("************** STORE LOADED **************");
      for (int index = 0; index < SB_IAPManager.instance.IAPItemCount(); ++index)
      {
        SB_IAPItem iapItemAtIndex = SB_IAPManager.instance.GetIAPItemAtIndex(index);
      }
      // Both page sets must exist before ResetToPage and HandleMenuPageSetChanged, which reads
      // their Count.
      SetupShopMenu();
      SetupMyPurchasedPacksMenu();
      // Example: a config value of 1 opens page 1; with no config object or no key, page 0 opens.
      // The value is a page index, not a page-set ID.
      int page = 0;
      if (SB_BaseScene.SCENE_CONFIG_OBJECT != null && SB_BaseScene.SCENE_CONFIG_OBJECT.GetValue(KEY_MENU_DEEPLINK) != null)
        page = (int) SB_BaseScene.SCENE_CONFIG_OBJECT.GetValue(KEY_MENU_DEEPLINK);
      _menu.ResetToPage(page);
      // The callbacks are attached only after the pages are built and reset; the next call sets
      // the title and message for the starting page directly.
      AddListeners();
      error("_menu.CurrentPage.pageSetID: " + _menu.CurrentPage.pageSetID);
      HandleMenuPageSetChanged(_menu.CurrentPage.pageSetID);
      error("Hiding info message");
      ShowInfoMessage(false, string.Empty);
      error("Setting SHOP_LAST_SEEN_NEW_ITEMS_VERSION_KEY to PlayerPrefs");
      // Saving the version marks the current set of new items as seen; nothing is saved when
      // ShopConfig is null.
      if (SB_IAPManager.instance.ShopConfig != null)
        PlayerPrefs.SetInt(SHOP_LAST_SEEN_NEW_ITEMS_VERSION_KEY, SB_IAPManager.instance.ShopConfig.NewItemsVersion);
      else
        error("SB_IAPManager.instance.ShopConfig is null!!!!!!!");
    }

    protected override void BuyItem(SB_IAPItem item)
    {
      base.BuyItem(item);
    }

    protected override void StartPurchase()
    {
      error("-- StartPurchase()");
      base.StartPurchase();
    }

    protected override void ItemAlreadyBought()
    {
      error("-- ItemAlreadyBought()");
      // Closes the detail panel, shows the already-bought alert from config copy, hides the info
      // message and rebuilds the menu.
      base.ItemAlreadyBought();
      HideDetails();
      ShowAlertPopup(SB_Utils.GetNodeValueFromConfigXML("config/copy/shop/store/text", "msg_already_bought", "id"), string.Empty, false);
      ShowInfoMessage(false, string.Empty);
      UpdateMenu();
    }

    protected override void PurchasedSuccess(string sku)
    {
      error("-- PurchasedSuccess()");
      base.PurchasedSuccess(sku);
      // Called before UpdateMenu, which rebuilds both page sets from the IAP and pack managers.
      SB_PackManager.instance.CheckDownloadedPacks();
      HideDetails();
      UpdateMenu();
    }

    protected override void PurchaseCancelled()
    {
      base.PurchaseCancelled();
    }

    protected override void RestorePurchases()
    {
      base.RestorePurchases();
    }

    protected override void RestoreSuccess()
    {
      base.RestoreSuccess();
    }

    private void ShowRestorePurchcasesButton(bool val)
    {
      val = false;
      _restorePurchasesBtn.gameObject.SetActive(val);
    }

    protected override void OnBtnHandler(SB_Button btn, string eventType)
    {
      // Only MouseUp events act. While details are showing, only the back and buy buttons are
      // handled here; otherwise only the restore button. The name switch below runs in either
      // state.
      if (eventType != "MouseUp")
        return;
      warn("SB_Button.MOUSE_UP btn.name: " + btn.name);
      if (_detailsShowing)
      {
        if (btn == _detailBackBtn)
          HideDetails();
        else if (btn == _buyBtn && _details.currentItem != null)
        {
          // The SKU is logged with the button event before the item goes to the base purchase
          // flow.
          Dictionary<string, string> parameters = new Dictionary<string, string>()
          {
            {
              "SKU",
              _details.currentItem.sku
            }
          };
          LogButtonEvent("BuyItem", parameters, false);
          BuyItem(_details.currentItem);
        }
      }
      else if (btn.name == "restore_purchases_btn")
      {
        LogButtonEvent("RestorePurchases", null, false);
        RestorePurchases();
      }
      switch (btn.name)
      {
        case "query_inventory_btn":
          _openIABWrapper.QueryInventory();
          break;
        case "ui_parents_area_btn":
          LogButtonEvent("Parents", null, false);
          LoadScene("ParentsArea", null, true);
          break;
      }
    }

    private void HandleConfirmYes()
    {
      if (_shopState != 6)
        return;
      RestorePurchases();
    }

    private void MenuItemSelected(SwipeMenuItem item)
    {
      // The cast assumes every menu item carries a ShopMenuItem, as every item this class builds
      // is cloned from the SwipeMenuItem template.
      ShopMenuItem shopMenuItem = (ShopMenuItem) item;
      warn("MenuItemSelected() shopMenuItem:" + shopMenuItem.id);
      if (shopMenuItem.iapItemData != null)
      {
        if (shopMenuItem.iapItemData.toDownload)
        {
          foreach (string packId in shopMenuItem.iapItemData.packIDs)
            DownloadPack(packId);
        }
        else
          ShowDetails(shopMenuItem.iapItemData);
      }
      else
      {
        if (shopMenuItem.packItemData == null)
          return;
        warn("** packItemData" + shopMenuItem.packItemData.ToString());
      }
    }

    public void ShowDetails(SB_IAPItem iapData)
    {
      error("-- ShowDetails()");
      Dictionary<string, string> parameters = new Dictionary<string, string>()
      {
        {
          "SKU",
          iapData.sku
        }
      };
      // The event is logged for every item, but type 1 items return before the panel opens.
      LogSceneEvent("ShowDetails", parameters, false);
      if (iapData.type == 1)
        return;
      // The title and menu are hidden and disabled while the panel sits at the origin; HideDetails
      // reverses each step.
      transform.Find("title/label").gameObject.SetActive(false);
      _menu.Enable(false);
      _menu.gameObject.SetActive(false);
      _details.transform.position = new Vector2(0.0f, 0.0f);
      _details.SetupProductDetails(iapData);
      _detailsShowing = true;
      ShowRestorePurchcasesButton(false);
    }

    public void HideDetails()
    {
      error("-- HideDetails()");
      transform.Find("title/label").gameObject.SetActive(true);
      _menu.Enable(true);
      _menu.gameObject.SetActive(true);
      _details.transform.position = new Vector2(0.0f, -1000f);
      _detailsShowing = false;
      ShowRestorePurchcasesButton(true);
      // Every hide returns _shopState to SHOP_STATE_IDLE, whichever path closed the panel.
      _shopState = SHOP_STATE_IDLE;
    }

    private void HandleMenuPageSetChanged(int pageSet)
    {
      error("-- HandleMenuPageSetChanged(" + pageSet + ")");
      // The message is cleared first, so it only shows when the current page set's list is empty;
      // an ID other than the two constants leaves the title empty.
      _shopMessageText.text = string.Empty;
      string title = string.Empty;
      switch (pageSet)
      {
        case PAGESET_STORE:
          error("-- ..about to LogSceneEvent 'MenuPage_Store'");
          LogSceneEvent("MenuPage_Store", null, false);
          title = SB_Utils.GetNodeValueFromConfigXML("config/copy/shop/store/text", "title", "id");
          error("-- _storeItemsPageSet.Count: " + _storeItemsPageSet.Count);
          if (_storeItemsPageSet.Count == 0)
          {
            LogSceneEvent("MenuPage_Store_no_items_available", null, false);
            _shopMessageText.text = SB_Utils.GetNodeValueFromConfigXML("config/copy/shop/store/text", "no_items_available", "id");
          }
          error("-- END ..about to LogSceneEvent 'MenuPage_Store'");
          break;
        case PAGESET_MY_PURCHASES:
          LogSceneEvent("MenuPage_MyPurchases", null, false);
          title = SB_Utils.GetNodeValueFromConfigXML("config/copy/shop/my_purchases/text", "title", "id");
          if (_myPurchasedItemsPageSet.Count == 0)
          {
            LogSceneEvent("MenuPage_MyPurchases_no_items_available", null, false);
            _shopMessageText.text = SB_Utils.GetNodeValueFromConfigXML("config/copy/shop/my_purchases/text", "no_items_available", "id");
            break;
          }
          break;
      }
      transform.Find("title/label").GetComponent<Text>().text = SB_Utils.SanitizeString(title);
      error("-- END HandleMenuPageSetChanged(" + pageSet + ")");
    }

    private void DownloadFailedPacks(KeyValueObject failedPacks)
    {
      if (failedPacks == null)
        return;
      foreach (string packId in failedPacks.Keys)
      {
        // The pack's local XML is deleted before the new download so the retry does not start from
        // the earlier copy.
        SB_LocalPackManager.instance.DeletePackXML(packId);
        DownloadPack(packId);
      }
    }

    protected override void HandleOnPopupEvent(SB_BasePopup popup, string eventType)
    {
      error("-- HandleOnPopupEvent() " + eventType);
      // Runs after the base handler. OK retries failed packs only in the download-failed state
      // with at least one failed pack; Close in that state returns to idle.
      base.HandleOnPopupEvent(popup, eventType);
      error("HandleOnPopupEvent - SHOP STATE: " + _shopState);
      switch (eventType)
      {
        case "gatingSuccess":
          break;
        case "optionOK":
          if (_shopState != SHOP_STATE_DOWNLOAD_FAILED || _failedPacks == null || _failedPacks.Count <= 0)
            break;
          DownloadFailedPacks(_failedPacks);
          break;
        case "optionClose":
          if (_shopState != SHOP_STATE_DOWNLOAD_FAILED)
            break;
          _shopState = SHOP_STATE_IDLE;
          break;
      }
    }

    protected override void PackDownloadSuccess()
    {
      base.PackDownloadSuccess();
      // Pack state is refreshed before the menu is rebuilt, then the detail panel is closed.
      SB_PackManager.instance.CheckDownloadedPacks();
      UpdateMenu();
      HideDetails();
    }

    protected override void UpdateMenu()
    {
      error("-- UpdateMenu() ");
      base.UpdateMenu();
      // Clears the menu before rebuilding so items are not added twice; unlike StoreLoaded it
      // always returns to page 0 and ignores the deep link.
      _menu.ClearMenu();
      SetupShopMenu();
      SetupMyPurchasedPacksMenu();
      _menu.ResetToPage(0);
      HandleMenuPageSetChanged(_menu.CurrentPage.pageSetID);
    }

    private void SetupShopMenu()
    {
      error("-- SetupShopMenu() ");
      warn("********* SetupShopMenu");
      warn("********* SB_IAPManager.instance.IAPItemCount() " + SB_IAPManager.instance.IAPItemCount());
      // A new list is created on each call, so earlier ShopMenuItem references are dropped from
      // this field.
      _storeItemsPageSet = new ArrayList();
      for (int index = 0; index < SB_IAPManager.instance.IAPItemCount(); ++index)
      {
        warn("********* Creating new item");
        SB_IAPItem iapItemAtIndex = SB_IAPManager.instance.GetIAPItemAtIndex(index);
        if (iapItemAtIndex == null)
          error("*** iapItem is null!!");
        if (iapItemAtIndex.enabled && (iapItemAtIndex.availableInStore || iapItemAtIndex.isFree) && !iapItemAtIndex.purchased || (iapItemAtIndex.toDownload || iapItemAtIndex.type == 1))
        {
          error("*** creating menu item");
          Transform swipeMenuItemTrans = transform.Find("SwipeMenu/SwipeMenuItem");
          if (swipeMenuItemTrans == null)
            error("*** swipeMenuItemTrans is null!!!!!!!!!!!!");
          GameObject menuItem = UnityEngine.Object.Instantiate(swipeMenuItemTrans.gameObject) as GameObject;
          if (menuItem == null)
            error("*** menuItem is null!!!!!!!!!!!!");
          error("*** menuItem created");
          ShopMenuItem menuItemData = menuItem.GetComponent<ShopMenuItem>();
          error("*** menuItemData created");
          string price = string.Empty;
          string cost = string.Empty;
          if (iapItemAtIndex == null)
            error("*** iapItem is null!!!!!!!!!!!!");
          // The label becomes the configured download copy for items to download, the free-price
          // copy for free items, and otherwise the store price from the inventory. It is written
          // to iapItem.cost before SetupIAPItem reads the item.
          if (iapItemAtIndex.toDownload)
            cost = SB_Utils.GetNodeValueFromConfigXML("config/copy/shop/buttons/button", "shop_iap_download", "id");
          else if (iapItemAtIndex.isFree)
          {
            warn("ITEM IS FREEEEEEEE!");
            cost = SB_Utils.GetNodeValueFromConfigXML("config/copy/shop/text", "item_free_price", "id");
          }
          else
          {
            SkuDetails skuDetails = null;
            if (_openIABWrapper.Inventory == null)
              error("*** (1) _openIABWrapper.Inventory is null!!!!!!");
            if (_openIABWrapper.Inventory.HasDetails(iapItemAtIndex.sku))
            {
              skuDetails = _openIABWrapper.Inventory.GetSkuDetails(iapItemAtIndex.sku);
              warn("tsku: " + skuDetails);
            }
            price = "99999";
            if (skuDetails != null)
              price = skuDetails.Price;
            cost = price;
          }
          iapItemAtIndex.cost = cost;
          error("*** about to call menuItemData.SetupIAPItem()");
          menuItemData.SetupIAPItem(iapItemAtIndex);
          // Download items go to the front. Example: A (buy), B (download), C (buy) are listed as
          // B, A, C.
          if (iapItemAtIndex.toDownload)
            _storeItemsPageSet.Insert(0, menuItemData);
          else
            _storeItemsPageSet.Add(menuItemData);
        }
      }
      // An empty list adds no page set, so the menu has no store page when nothing qualifies.
      if (_storeItemsPageSet.Count > 0)
      {
        _menu.AddPageSet(_storeItemsPageSet, new Vector2(3f, 1f), new Vector2(155f, 220f), PAGESET_STORE);
      }
    }

    private void SetupMyPurchasedPacksMenu()
    {
      error("-- SetupMyPurchasedPacksMenu()");
      // Only packs whose downloaded flag is set become items; each clones the same template and
      // has its ShopMenuItem component's enabled flag turned off.
      _myPurchasedItemsPageSet = new ArrayList();
      for (int index = 0; index < SB_PackManager.instance.PackItemCount(); ++index)
      {
        bool flag = false;
        SB_PackItem packItemAtIndex = SB_PackManager.instance.GetPackItemAtIndex(index);
        if (packItemAtIndex.downloaded)
          flag = true;
        if (flag)
        {
          GameObject menuItem = UnityEngine.Object.Instantiate(transform.Find("SwipeMenu/SwipeMenuItem").gameObject) as GameObject;
          ShopMenuItem menuItemData = menuItem.GetComponent<ShopMenuItem>();
          menuItemData.SetupPackItem(packItemAtIndex);
          menuItemData.enabled = false;
          _myPurchasedItemsPageSet.Add(menuItemData);
        }
        else
          Debug.LogError("(2)_openIABWrapper.Inventory is null!!!!  pack details: " + packItemAtIndex.ToString());
      }
      // As with the store, an empty list adds no page set.
      if (_myPurchasedItemsPageSet.Count > 0)
      {
        _menu.AddPageSet(_myPurchasedItemsPageSet, new Vector2(3f, 1f), new Vector2(155f, 220f), PAGESET_MY_PURCHASES);
      }
      error("-- END SetupMyPurchasedPacksMenu()");
    }

    private ArrayList CreateEmptyPageSet()
    {
      error("-- CreateEmptyPageSet() ");
      ArrayList pageSet = new ArrayList();
      GameObject menuItem = UnityEngine.Object.Instantiate(transform.Find("SwipeMenu/SwipeMenuItemEmpty").gameObject) as GameObject;
      ShopMenuItem menuItemData = menuItem.GetComponent<ShopMenuItem>();
      pageSet.Add(menuItemData);
      return pageSet;
    }

    private void AddListeners()
    {
      // The callbacks are assigned rather than added, so calling this more than once does not
      // stack handlers.
      _menu.OnHandleTap = item => MenuItemSelected(item);
      _menu.OnPageSetChanged = pageSet => HandleMenuPageSetChanged(pageSet);
    }

    private void RemoveListeners()
    {
      _menu.OnHandleTap = null;
      _menu.OnPageSetChanged = null;
    }

    private void CheckCachedShopImages()
    {
      error("-- CheckCachedShopImages() ");
      Debug.Log((object) "----------------------------------------------");
      // The expiry is stored as a DateTime string in the invariant culture; with no stored value
      // it defaults to one day ago, so the first run always clears the cache. A value that doesn't
      // read counts as expired.
      string str = PlayerPrefs.GetString("ShopImagesExpiryDate");
      Debug.Log((object) ("CheckCachedShopImages() expiryStr: " + str));
      DateTime now = DateTime.Now;
      DateTime dateTime = now.AddDays(-1.0);
      if (str.Length > 0)
        DateTime.TryParse(str, CultureInfo.InvariantCulture, DateTimeStyles.None, out dateTime);
      Debug.LogError((object) ("NOW: " + (object) now));
      Debug.LogError((object) ("expiry: " + (object) dateTime));
      // Example: a stored expiry of Monday noon checked on Tuesday counts as expired, so the new
      // expiry becomes Thursday and the local shop files are deleted. Before Monday noon, nothing
      // changes.
      if (now > dateTime)
      {
        DateTime dt = now.AddDays(2.0);
        Debug.Log((object) ("CheckCachedShopImages() Setting new expiry date: " + (object) dt));
        PlayerPrefs.SetString("ShopImagesExpiryDate", dt.ToString(CultureInfo.InvariantCulture));
        SB_ShopUtils.DeleteLocalShopFiles();
      }
      Debug.Log((object) "----------------------------------------------");
    }

    private ArrayList GetTestData()
    {
      return new ArrayList()
      {
        "pack1"
      };
    }

    protected override void OnDestroy()
    {
      _menu = null;
      _shopMessageText = null;
      // The page-set lists are cleared and released; the ShopInfoMessage child is destroyed
      // explicitly before the base OnDestroy runs.
      if (_storeItemsPageSet != null)
      {
        _storeItemsPageSet.Clear();
        _storeItemsPageSet = null;
      }
      if (_myPurchasedItemsPageSet != null)
      {
        _myPurchasedItemsPageSet.Clear();
        _myPurchasedItemsPageSet = null;
      }
      _restorePurchasesBtn = null;
      _details = null;
      _detailBackBtn = null;
      _buyBtn = null;
      Destroy(transform.Find("ShopInfoMessage").gameObject);
      base.OnDestroy();
    }
  }
}
