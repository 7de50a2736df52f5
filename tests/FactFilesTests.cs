/*
 * Drives the fact files menu through host commands and checks what its swipe menu shows and does:
 * which tiles sit on which page, which are marked locked, that tapping a locked tile changes no
 * scene while an unlocked one opens its file with text and picture, and which page the back button
 * returns to. Pages and Tile read the live scene each time they are called, so every assertion
 * sees the state left by the Run just before it.
 */
using System.Linq;
using Host;
using UnityEngine;
using UnityEngine.UI;
using ValnoNor;
using ValnoNor.CALVOZO;
using ValnoNor.UI.SwipeMenu;
using Xunit;

namespace Tests
{
	public class FactFilesTests : HostTest
	{
		/// <summary>The fact files' tiles page by page (GetComponents: GetComponent would add one).</summary>
		static string[][] Pages()
		{
			Transform pages = Program.Lookup("SwipeMenu/Pages").transform;
			// Each page child becomes one array of tile ids, and a tile whose Lock child is active
			// gets " locked" added, so a locked bio_monster2 reads "bio_monster2 locked".
			return Enumerable.Range(0, pages.childCount).Select(p => pages.GetChild(p).GetComponentsInChildren<MelmeVioSwipeMenuItem>()
				.Select(t => t.assetData.id + (t.transform.Find("Lock").gameObject.activeSelf ? " locked" : "")).ToArray()).ToArray();
		}

		static MelmeVioSwipeMenuItem Tile(string id)
		{
			// First throws when no tile has the id, so a tile that is not there fails the test
			// here, before any tap.
			return Engine.SceneRoot.GetComponentsInChildren<MelmeVioSwipeMenuItem>().First(t => t.assetData.id == id);
		}

		[Fact]
		public void TheMenuListsBiosBySubtypeUnlockedFirstOnlyAnUnlockedOneOpensAndBackReturnsToItsPage()
		{
			Load("TitleMenu");
			Run("wait 1", "tap Buttons/FactFiles/Button/Sprite", "wait 3");
			// Four pages with one subtype each; on the monster page the unlocked tile comes before
			// the locked one.
			Assert.Equal(new[] { new[] { "bio_doctor1" }, new[] { "bio_companion1" }, new[] { "bio_monster1", "bio_monster2 locked" }, new[] { "bio_prop_key" } }, Pages());

			// Two leftward drags move from page 0 to page 2, where the monster tiles are; the
			// final assertion expects to be back on that page.
			Run("drag 800 384 300 384", "wait 1", "drag 800 384 300 384", "wait 1");
			Engine.Tap(Tile("bio_monster2").gameObject);
			Run("wait 1");
			// The pending scene is still the menu, which shows that the locked tile opened
			// nothing.
			Assert.Equal("FactFiles_Menu", SB_Globals.nextSceneName);

			Engine.Tap(Tile("bio_monster1").gameObject);
			Run("wait 2");
			Assert.Equal("FactFiles_FileView", Engine.LoadedScene);
			Assert.Equal("The Robot", Program.Lookup("title/label").GetComponent<Text>().text);
			Assert.StartsWith("A metal monster", Program.Lookup("content/Canvas/Panel/label").GetComponent<Text>().text);
			Assert.True(Program.Lookup("image/image/Asset").GetComponent<CALVOZOScaledSprite>().LoadedSuccessfully);

			Run("tap back_btn", "wait 2");
			Assert.Equal("FactFiles_Menu", Engine.LoadedScene);
			// Page index 2 is the page the two drags reached before the file was opened.
			Assert.Equal(2, Program.Lookup("SwipeMenu").GetComponent<SwipeMenu>().GetCurrentPageNumber());
		}
	}
}
