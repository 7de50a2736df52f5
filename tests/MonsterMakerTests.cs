/*
 * Tests the monster maker menus and game: saved monsters read from the profile's folder become
 * tiles, with a new tile after them while there is room; body parts are paged by subtype with lock
 * and shop tiles; and a monster built part by part is saved as a picture and XML and opens again
 * with its parts. The constructor clears the creation id, picks profile 1 and installs the default
 * pack, so the body-part assets exist. Click turns a grid cell into a screen point, so taps reach
 * tiles as the pointer would.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;
using UnityEngine;
using ValnoNor.Base;
using ValnoNor.CALVOZO;
using ValnoNor.MelmeVio.Games.MonsterMaker;
using ValnoNor.Scenes;
using ValnoNor.UI.SwipeMenu;
using ValnoNor.User;
using Xunit;

namespace Tests
{
	public class MonsterMakerTests : HostTest
	{
		public MonsterMakerTests()
		{
			// The creation id is static and would otherwise carry over from the last test.
			GameConfig.MONSTER_CREATION_ID = string.Empty;
			SB_UserProfileManager.instance.CurrentProfile = SB_UserProfileManager.instance.GetProfileVO(1);
			Load("Splash");
			MelmeVioPackManager.instance.CheckDefaultPackInstalled(Scene<SB_SplashScene>());
			// The default pack installs while the engine runs, so two seconds are given for it to
			// finish.
			Engine.Run(2f);
		}

		/// <summary>The tiles of the swipe menu, page by page.</summary>
		static List<T[]> Pages<T>() where T : SwipeMenuItem
		{
			Transform pages = Engine.SceneRoot.transform.Find("SwipeMenu/Pages");
			List<T[]> list = new List<T[]>();
			for (int i = 0; i < pages.childCount; i++) list.Add(pages.GetChild(i).GetComponentsInChildren<T>());
			return list;
		}

		/// <summary>Clicks the tile at column, row of a grid with 86 apart, as the pointer would on screen.</summary>
		void Click(int columns, int rows, int column, int row)
		{
			// The grid is centred on 512,384, and rows go down the screen: for 4 columns and 3
			// rows, cell 0,0 is x = 512 - 172 + 43 = 383 and y = 384 + 129 - 43 = 470.
			float x = 512 - columns * 43 + 43 + column * 86, y = 384 + rows * 43 - 43 - row * 86;
			Run("click " + x + " " + y, "wait 1");
		}

		/// <summary>
		/// Throws if the tile has no child of that name.
		/// </summary>
		static bool Shows(SwipeMenuItem tile, string child) { return tile.transform.Find(child).gameObject.activeSelf; }

		[Fact]
		public void CreationsShowEachSavedPictureAndANewTileOpeningTheBodyPartsAndAMonsterOpensInTheGame()
		{
			string folder = MonsterManager.instance.MonstersRootFolder + "/monster_1";
			Directory.CreateDirectory(folder);
			// A 192 by 192 picture next to its XML makes one saved monster.
			File.WriteAllBytes(folder + "/monster_1.png", new Texture2D(192, 192).EncodeToPNG());
			File.WriteAllText(folder + "/monster_1.xml", "<monster />");
			Load("MonsterMaker_CreationsMenu");

			MonsterMakerSwipeMenuItem[] tiles = Pages<MonsterMakerSwipeMenuItem>().Single();
			Assert.Equal(new[] { "monster_1", "NEW BTN" }, tiles.Select(t => t.id));
			Assert.False(Shows(tiles[0], "New"));
			Assert.True(tiles[0].transform.Find("Content").GetComponentInChildren<CALVOZOScaledSprite>().LoadedSuccessfully);
			Assert.True(Shows(tiles[1], "New"));

			// The saved monster opens the game with its id set as the creation id; the new tile
			// opens the body parts and leaves the id empty.
			Click(4, 3, 0, 0);
			Assert.Equal("MonsterMaker_Game", Engine.LoadedScene);
			Assert.Equal("monster_1", GameConfig.MONSTER_CREATION_ID);

			Load("MonsterMaker_CreationsMenu");
			Click(4, 3, 1, 0);
			Assert.Equal("MonsterMaker_BodyPartsMenu", Engine.LoadedScene);
			Assert.Equal(string.Empty, GameConfig.MONSTER_CREATION_ID);
		}

		[Fact]
		public void ThirtySixSavedMonstersFillThreePagesAndLeaveNoNewTile()
		{
			// Ids 10 to 45 make 36 monsters, enough to fill three 4 by 3 pages of 12, so no room
			// is left for the new tile.
			for (int i = 10; i < 46; i++)
			{
				string folder = MonsterManager.instance.MonstersRootFolder + "/monster_" + i;
				Directory.CreateDirectory(folder);
				File.WriteAllBytes(folder + "/monster_" + i + ".png", new Texture2D(2, 2).EncodeToPNG());
			}
			Load("MonsterMaker_CreationsMenu");

			List<MonsterMakerSwipeMenuItem[]> pages = Pages<MonsterMakerSwipeMenuItem>();
			Assert.Equal(new[] { 12, 12, 12 }, pages.Select(p => p.Length));
			Assert.DoesNotContain("NEW BTN", pages.SelectMany(p => p).Select(t => t.id));
		}

		[Fact]
		public void BodyPartsArePagedBySubtypeLockedOnesShowTheLockAndDoNothingTheShopTileOpensTheGateAndAPartOpensTheGame()
		{
			Load("MonsterMaker_BodyPartsMenu");
			Engine.Run(1.5f);

			List<MelmeVioSwipeMenuItem[]> pages = Pages<MelmeVioSwipeMenuItem>();
			// The trailing comma shows each page ends with a tile whose id is empty, the shop tile
			// checked two lines below.
			Assert.Equal(new[] { "head1,head2,", "torso1,", "arm1,", "leg1,", "misc1," }, pages.Select(p => string.Join(",", p.Select(t => t.id))));
			Assert.Equal(new[] { false, true, false }, pages[0].Select(t => Shows(t, "Lock")));
			Assert.True(pages.All(p => Shows(p.Last(), "Store") && p.Last().shopLink));

			// Cell 1 is the locked head2, and clicking it leaves the menu as it was.
			Click(5, 3, 1, 0);
			Assert.Equal("MonsterMaker_BodyPartsMenu", Engine.LoadedScene);

			// The shop tile opens the gate popup, whose data names the shop scene to go to once it
			// is passed.
			Click(5, 3, 2, 0);
			Assert.Equal("ShopScene_Menu", Host.Program.Lookup("SB_GatingPopup_Prefab(Clone)").GetComponent<SB_BasePopup>().vo.data);

			Load("MonsterMaker_BodyPartsMenu");
			Engine.Run(1.5f);
			Click(5, 3, 0, 0);
			Assert.Equal("MonsterMaker_Game", Engine.LoadedScene);
			// The chosen part becomes the first part id in the XML that the game reads.
			Assert.Equal("head1", GameConfig.MonsterXML.SelectSingleNode("monster/part/@id").Value);
		}

		[Fact]
		public void AMonsterMadePartByPartIsSavedWithItsPictureListedForTheStoriesAndReopensWithItsParts()
		{
			Load("MonsterMaker_CreationsMenu");
			// With no saved monsters, cell 0,0 is the new tile.
			Click(4, 3, 0, 0);
			Engine.Run(1.5f);
			Click(5, 3, 0, 0);
			Run("tap btn_add_part", "wait 2");
			Run("drag 800 470 200 470", "wait 1");
			Click(5, 3, 0, 0);
			Run("tap btn_add_part", "wait 2");
			// After the drag to the torso page, adding a part returns to page 1 rather than to the
			// first page.
			Assert.Equal(1, Engine.SceneRoot.transform.Find("SwipeMenu").GetComponent<SwipeMenu>().GetCurrentPageNumber());
			Click(5, 3, 0, 0);
			Run("tap btn_done", "wait 1");

			Assert.Equal("MonsterMaker_CreationsMenu", Engine.LoadedScene);
			MonsterMakerSwipeMenuItem tile = Pages<MonsterMakerSwipeMenuItem>().Single()[0];
			string id = GameConfig.MONSTER_CREATION_ID;
			string png = SB_UserProfileManager.instance.CurrentProfileFolder + "/monsters/" + id + "/" + id + ".png";
			Assert.Equal(id, tile.id);
			Assert.Equal("file:///" + png, tile.assetData.FileName);

			Texture2D picture = new Texture2D(2, 2);
			picture.LoadImage(File.ReadAllBytes(png));
			Texture2D head = new Texture2D(2, 2), torso = new Texture2D(2, 2);
			head.LoadImage(File.ReadAllBytes(Data + "/assets/monstermaker/head1.png"));
			torso.LoadImage(File.ReadAllBytes(Data + "/assets/monstermaker/torso1.png"));
			// Unity counts pixel rows from the bottom, so the head's centre pixel lands higher in
			// the 192 picture (y 160) than the torso's (y 96), and both empty corners are
			// transparent.
			Assert.Equal(head.GetPixel(32, 32), picture.GetPixel(96, 160));
			Assert.Equal(torso.GetPixel(32, 32), picture.GetPixel(96, 96));
			Assert.Equal(0f, picture.GetPixel(32, 96).a);
			Assert.Equal(0f, picture.GetPixel(96, 32).a);

			Click(4, 3, 0, 0);
			Assert.Equal("MonsterMaker_Game", Engine.LoadedScene);
			XmlNodeList parts = GameConfig.MonsterXML.SelectNodes("monster/part/@id");
			Assert.Equal(new[] { "head1", "torso1" }, parts.Cast<XmlNode>().Select(n => n.Value));
			// The game shows the saved picture at its full 192 pixel width.
			Assert.Equal(192, Engine.SceneRoot.transform.Find("Monster").GetComponent<SpriteRenderer>().sprite.texture.width);
		}
	}
}
