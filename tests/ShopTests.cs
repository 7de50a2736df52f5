/*
 * Runs the shop menu against the harness's store and pack server, checking price labels, a refused
 * purchase, a free download, a failed download with retry and cached images across a culture
 * change. Tile finds a shop tile by its visible title, and Shown reads a Text found by path. Menu
 * builds a seven-item SwipeMenu on its own, for the paging, drag and tap tests at the end.
 */
using System.Collections;
using System.Globalization;
using System.IO;
using System.Linq;
using Host;
using OnePF;
using UnityEngine;
using UnityEngine.UI;
using ValnoNor.InAppPurchasing.Local;
using ValnoNor.InAppPurchasing.Shop;
using ValnoNor.Scenes.Shop;
using ValnoNor.UI.SwipeMenu;
using ValnoNor.User;
using Xunit;

namespace Tests
{
	public class ShopTests : HostTest
	{
		const string Alert = "SB_AlertPopup_Prefab(Clone)/panel/";

		static ShopMenuItem Tile(string title)
		{
			// the tile whose title shows (GetComponents: GetComponent would add one)
			return Engine.SceneObjects().SelectMany(o => o.GetComponents<ShopMenuItem>()).First(t => t.transform.Find("title").GetComponent<Text>().text == title);
		}

		static string Shown(string path)
		{
			return Program.Lookup(path).GetComponent<Text>().text;
		}

		[Fact]
		public void TheStoreSellsAtTheStorePriceRefusesUnpaidAndAFreePackDownloadsIntoMyPurchases()
		{
			Load("ShopScene_Menu");
			// A paid pack's label shows the store's price; a free pack shows "Download".
			Assert.Equal("£1.99", Tile("Monster pack").transform.Find("cost").GetComponent<Text>().text);
			Assert.Equal("Download", Tile("Space pack").transform.Find("cost").GetComponent<Text>().text);

			Engine.Tap(Tile("Monster pack").gameObject);
			Run("wait 0.5");
			Assert.Equal("Monster pack", Shown("ShopItemDetails/title"));
			Run("tap ShopItemDetails/buy_btn", "wait 1");
			Assert.Contains("no payment was made", Shown(Alert + "text/body"));
			// The refused purchase neither marks the SKU purchased nor stores the pack XML.
			Assert.False(SB_IAPManager.instance.GetIAPItemWithSku("pack3").purchased);
			Assert.False(SB_LocalPackManager.instance.HasPackXML("pack3"));

			Run("tap " + Alert + "ok_btn", "wait 1", "tap ShopItemDetails/shop_back_btn", "wait 1");
			Engine.Tap(Tile("Space pack").gameObject);
			Run("wait 1");
			// The free pack's download writes its assets under the data folder and records pack2
			// as installed on profile 0.
			Assert.True(File.Exists(Path.Combine(Data, "assets", "backgrounds", "bg_moon.png")));
			Assert.Equal("true", SB_UserProfileManager.instance.GetProfileVO(0).installedIAPPacks.GetValue("pack2"));
			// Once installed, the tile's cost is blank and it moves to page set 1, while the
			// unbought pack keeps its price.
			Assert.Equal("", Tile("Space pack").transform.Find("cost").GetComponent<Text>().text);
			Assert.Equal(1, Tile("Space pack").GetComponentInParent<SwipeMenuPage>().pageSetID);
			Assert.Equal("£1.99", Tile("Monster pack").transform.Find("cost").GetComponent<Text>().text);
		}

		[Fact]
		public void ABoughtPackTheServerLacksReportsTheErrorAndOkTriesAgain()
		{
			// The store is told pack3 is bought, so tapping it goes straight to download, which
			// the server cannot serve.
			OpenIAB.MarkBought("pack3");
			Load("ShopScene_Menu");
			Engine.Tap(Tile("Monster pack").gameObject);
			Run("wait 1");
			Assert.Contains("Pack pack3 could not be downloaded", Shown(Alert + "text/body"));

			Run("tap " + Alert + "ok_btn", "wait 1");
			// Two error lines mean ok triggered one retry; the alert is back afterwards and the
			// label reads Download again.
			Assert.Equal(2, Output.ToString().Split("status: packDownloadError, pack3").Length - 1);
			Assert.NotNull(Program.Lookup(Alert + "ok_btn"));
			Assert.Equal("Download", Tile("Monster pack").transform.Find("cost").GetComponent<Text>().text);
		}

		[Fact]
		public void TheShopStartsWholeAfterTheDeviceChangesItsCultureAndKeepsItsImagesTillTheStoredExpiry()
		{
			CultureInfo.CurrentCulture = new CultureInfo("en-US");
			Load("ShopScene_Menu");
			// a later run, with no profile chosen yet
			SB_UserProfileManager.instance.CurrentProfile = null;
			CultureInfo.CurrentCulture = new CultureInfo("nb-NO");
			Load("ShopScene_Menu");
			Engine.Tap(Tile("Space pack").gameObject);
			Run("wait 1");
			// With no current profile, the install is still recorded on profile 0.
			Assert.Equal("true", SB_UserProfileManager.instance.GetProfileVO(0).installedIAPPacks.GetValue("pack2"));
			// Only one new expiry is written across both loads: the second load, under nb-NO, read
			// back the expiry the first one stored.
			Assert.Equal(1, Output.ToString().Split("CheckCachedShopImages() Setting new expiry date").Length - 1);
		}

		static SwipeMenu Menu(ArrayList items)
		{
			SwipeMenu menu = new GameObject("SwipeMenu").AddComponent<SwipeMenu>();
			// Seven items are added to the caller's list so the test can compare a tapped item
			// with items[5].
			for (int i = 0; i < 7; i++) items.Add(new GameObject("item" + i).AddComponent<SwipeMenuItem>());
			// The short run lets the new components start before AddPageSet arranges them.
			Engine.Run(0.1f);
			// A 3×1 grid of 155×220 items splits seven items 3, 3, 1, which makes the three pages
			// checked below.
			menu.AddPageSet(items, new Vector2(3, 1), new Vector2(155, 220));
			return menu;
		}

		[Fact]
		public void ASwipeMenuPagesItsItemsByGridADragFlipsThePageAndATapReportsTheItem()
		{
			ArrayList items = new ArrayList();
			SwipeMenu menu = Menu(items);
			SwipeMenuItem tapped = null;
			menu.OnHandleTap = item => tapped = item;
			Assert.Equal(3, menu.transform.Find("Pages").childCount);

			// A 500-pixel leftward drag turns to page 1, which holds items 3 to 5, and the click
			// at x 667 must hit items[5].
			Run("drag 800 384 300 384", "wait 1");
			Assert.Equal(1, menu.GetCurrentPageNumber());
			Run("click 667 384", "wait 0.2");
			Assert.Same(items[5], tapped);
		}

		[Fact]
		public void AShortFlickTurnsThePageEitherWay()
		{
			SwipeMenu menu = Menu(new ArrayList());
			// A 150-pixel flick turns forward, and the same flick reversed turns back.
			Run("drag 600 384 450 384", "wait 1");
			Assert.Equal(1, menu.GetCurrentPageNumber());
			Run("drag 450 384 600 384", "wait 1");
			Assert.Equal(0, menu.GetCurrentPageNumber());
		}
	}
}
