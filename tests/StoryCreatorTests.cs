/*
 * Drives the story creator from the title menu through its story, page, asset and sound menus and
 * its editor, then reads the saved story.xml and page pictures back. Stories are written in
 * advance with SaveStory from XML built by Page and Sprite, and OpenPage walks the menus to one
 * page and, if asked, one cell. Click and Drag turn world positions into screen commands; Editor,
 * Cell and Tool reach into the loaded editor scene. The constructor resets the shared editor
 * settings and clears the asset menu data so state does not carry from one test to the next. The
 * last tests work on a tween, sprites and a screen grab directly, without a scene.
 */
using System;
using System.Collections;
using System.Globalization;
using System.IO;
using System.Xml;
using Host;
using UnityEngine;
using UnityEngine.UI;
using ValnoNor.CALVOZO;
using ValnoNor.InAppPurchasing.Local;
using ValnoNor.InAppPurchasing.Shop;
using ValnoNor.MelmeVio.Games.Story;
using ValnoNor.MelmeVio.Games.StoryCreator;
using ValnoNor.UI.SwipeMenu;
using ValnoNor.User;
using ValnoNor.Utils;
using Xunit;

namespace Tests
{
	public class StoryCreatorTests : HostTest
	{
		const string Keys = "KeyboardContainer/Keyboard/key_";
		/// <summary>
		/// This is the static settings object itself, so what the editor writes, such as StoryID,
		/// is readable here.
		/// </summary>
		readonly StoryCreatorEditorSettings _settings = GameConfig.STORY_EDITOR_SETTINGS;

		public StoryCreatorTests()
		{
			_settings.Reset();
			// Clearing the cached asset menu data makes each test build its asset lists afresh.
			GameConfig.ASSET_MENU_KV = null;
		}

		/// <summary>The creator opened from the title menu (profile 1, the default pack installed).</summary>
		void OpenCreator(bool tutorialDone = true)
		{
			Load("TitleMenu");
			Run("wait 2");
			// Setting tutorialNum one past the "Complete" step skips the tutorial; the profile is
			// read after the TitleMenu load and wait.
			if (tutorialDone) SB_UserProfileManager.instance.CurrentProfile.tutorialNum = TutorialScene.GetTutorialNum("Complete") + 1;
			Run("tap Buttons/StoryCreator/Button/Sprite", "wait 2");
		}

		/// <summary>A saved story of these pages (page XML), each with a picture as wide as 10 + its number.</summary>
		string SaveStory(params string[] pages)
		{
			// The generated id names the story's folder and is returned for later lookups.
			string id = StoryManager.instance.GenerateUniqueName();
			XmlDocument doc = new XmlDocument();
			doc.LoadXml("<story>" + string.Concat(pages) + "</story>");
			StoryManager.instance.SaveStory(SB_Utils.BeautifyXML(doc), id);
			for (int n = 0; n < pages.Length; n++)
				File.WriteAllBytes(StoryManager.instance.GetImageFilePath(id, n, ".jpg"), new Texture2D(10 + n, 10).EncodeToJPG());
			return id;
		}

		static string Page(int number, string layout, string cells = "")
		{
			// For example, Page(1, "Page2") gives <page number="1" layoutType="Page2"></page>.
			return "<page number=\"" + number + "\" layoutType=\"" + layout + "\">" + cells + "</page>";
		}

		static string Sprite(string cell, string type, string file, float x, float y, string text = null)
		{
			string textNode = text == null ? "" : "<text size=\"40\" sizeMin=\"10\" sizeMax=\"40\" colour=\"000000\"><![CDATA[" + text + "]]></text>";
			// Coordinates are joined with string concatenation, so the current culture formats
			// them; tests save before changing culture to keep a decimal point in the file.
			return "<cell name=\"" + cell + "\"><sprite><cell>" + cell + "</cell><type>" + type + "</type>" + textNode + "<asset file=\"" + file
				+ "\"/><size width=\"64\" height=\"128\"/><position x=\"" + x + "\" y=\"" + y + "\"/><rotation z=\"0\"/><scale x=\"1\" y=\"1\"/></sprite></cell>";
		}

		/// <summary>Opens a saved story's page in the editor and, for a page of several cells, picks a cell.</summary>
		void OpenPage(string id, int page, int cell = -1)
		{
			OpenCreator();
			Engine.Tap(Tile<MelmeVioStorySwipeMenuItem>(t => t.storyID == id).gameObject);
			Run("wait 2");
			Engine.Tap(Tile<MelmeVioPageSwipeMenuItem>(t => t.pageData != null && t.pageData.PageNum == page).gameObject);
			Run("wait 2");
			// A cell is picked by clicking its world position; the default of -1 skips the pick.
			if (cell >= 0) Click(Editor().transform.Find("StoryPage").GetComponentInChildren<StoryPage>().GetCell(cell).transform.position);
			Run("wait 1");
		}

		static T Tile<T>(Func<T, bool> match) where T : SwipeMenuItem
		{
			// Only tiles whose parent is a SwipeMenuPage count; Array.Find returns null when none
			// match, which the Null asserts rely on.
			return Array.Find(Engine.SceneRoot.GetComponentsInChildren<T>(), t => t.transform.parent.name.StartsWith("SwipeMenuPage") && match(t));
		}

		static void Click(Vector3 world, float dx = 0f, float dy = 0f)
		{
			Vector3 s = Camera.main.WorldToScreenPoint(world);
			// InvariantCulture keeps a decimal point in the command even while a test runs under
			// de-DE.
			Program.Execute(string.Format(CultureInfo.InvariantCulture, "click {0} {1}", s.x + dx, s.y + dy));
		}

		static void Drag(Vector3 from, Vector3 to)
		{
			Vector3 a = Camera.main.WorldToScreenPoint(from), b = Camera.main.WorldToScreenPoint(to);
			Program.Execute(string.Format(CultureInfo.InvariantCulture, "drag {0} {1} {2} {3}", a.x, a.y, b.x, b.y));
		}

		static StoryCreatorEditor Editor() { return Engine.SceneRoot.GetComponent<StoryCreatorEditor>(); }

		static StoryPageCell Cell(int n) { return Editor().transform.Find("StoryPage").GetComponentInChildren<StoryPage>().GetCell(n); }

		static TransformTool Tool() { return Editor().transform.Find("TransformTool").GetComponent<TransformTool>(); }

		XmlDocument SavedStory(string id)
		{
			XmlDocument doc = new XmlDocument();
			doc.LoadXml(File.ReadAllText(StoryManager.instance.GetFilePath(id) + "/story.xml"));
			return doc;
		}

		[Fact]
		public void TheNewStoryTileOpensTheCoverWhoseTypedTitleIsSavedWithItsPictureAndListed()
		{
			OpenCreator(tutorialDone: false);
			Assert.True(TutorialScene.IsCurrentTutorial("CreateNewStory"));
			// With the tutorial unfinished it starts on CreateNewStory and moves to CreateNewPage
			// once the cover opens.
			Engine.Tap(Tile<MelmeVioStorySwipeMenuItem>(t => t.id == "NEW_STORY_BTN").gameObject);
			Run("wait 2");
			Assert.Equal("StoryCreator_Editor", Engine.LoadedScene);
			Assert.True(TutorialScene.IsCurrentTutorial("CreateNewPage"));

			// "HI" is typed into the cover title; done closes the keyboard, and tick saves and
			// leaves for the page menu.
			Run("tap " + Keys + "H", "tap " + Keys + "I", "tap " + Keys + "done", "wait 1", "tap tick_btn", "wait 2");

			Assert.Equal("StoryCreator_PickPageMenu", Engine.LoadedScene);
			// The editor settings hold the new story's id, which is how the test finds its folder.
			string id = _settings.StoryID;
			Assert.Equal("HI", SavedStory(id).SelectSingleNode("story/page[@number='0']/cell/sprite[asset/@file='speech/title_text.png']/text").InnerText);
			Texture2D picture = new Texture2D(2, 2);
			picture.LoadImage(File.ReadAllBytes(StoryManager.instance.GetImageFilePath(id, 0, ".jpg")));
			// The cover picture is stored at 206×292.
			Assert.Equal(new Vector2(206, 292), new Vector2(picture.width, picture.height));

			Run("tap UIControls/ui_back_btn", "wait 2");
			Assert.Equal("StoryCreator_PickStoryMenu", Engine.LoadedScene);
			Assert.NotNull(Tile<MelmeVioStorySwipeMenuItem>(t => t.storyID == id));
		}

		[Fact]
		public void ANewPageTakesTheLayoutChosenAndIsSavedAfterTheStorysPages()
		{
			string id = SaveStory(Page(0, "Page0"));
			OpenCreator();
			Engine.Tap(Tile<MelmeVioStorySwipeMenuItem>(t => t.storyID == id).gameObject);
			Run("wait 2");
			Engine.Tap(Tile<MelmeVioPageSwipeMenuItem>(t => t.id == "NEW_PAGE_BTN").gameObject);
			Run("wait 2");
			Engine.Tap(Tile<SwipeMenuItem>(t => t.id == "Page3").gameObject);
			Run("wait 2");

			Assert.Equal("StoryCreator_Editor", Engine.LoadedScene);
			// Layout Page3 gives the new page three cells.
			Assert.Equal(3, Editor().transform.Find("StoryPage/Page3").GetComponent<StoryPage>().NumberOfCells);
			Run("tap UIControls/ui_back_btn", "wait 2");

			Assert.Equal("StoryCreator_PickPageMenu", Engine.LoadedScene);
			// Back saves the new page as number 1, after the cover, together with its picture.
			Assert.Equal("Page3", SavedStory(id).SelectSingleNode("story/page[@number='1']/@layoutType").Value);
			Assert.NotNull(Tile<MelmeVioPageSwipeMenuItem>(t => t.pageData != null && t.pageData.PageNum == 1));
			Assert.True(File.Exists(StoryManager.instance.GetImageFilePath(id, 1, ".jpg")));
		}

		[Fact]
		public void DeletingAPageRenumbersTheLaterPagesAndTheirPicturesAndTheCoverCannotGo()
		{
			// Pages 0 to 2 use layouts Page0, Page2 and Page5 and have pictures 10, 11 and 12
			// wide.
			string id = SaveStory(Page(0, "Page0"), Page(1, "Page2"), Page(2, "Page5"));
			OpenCreator();
			Engine.Tap(Tile<MelmeVioStorySwipeMenuItem>(t => t.storyID == id).gameObject);
			Run("wait 2");
			// The cover's delete button stays hidden.
			Assert.False(Tile<MelmeVioPageSwipeMenuItem>(t => t.pageData != null && t.pageData.PageNum == 0).transform.Find("btn_delete").gameObject.activeSelf);

			Engine.Tap(Tile<MelmeVioPageSwipeMenuItem>(t => t.pageData != null && t.pageData.PageNum == 1).transform.Find("btn_delete").gameObject);
			Run("wait 1", "tap ConfirmPopup/PopupHolder/DeleteYesBtn", "wait 1");

			XmlDocument story = SavedStory(id);
			// After page 1 is deleted, the old page 2 becomes page 1 and keeps its Page5 layout
			// and its 12-wide picture; no page 2 file or tile remains.
			Assert.Equal("Page5", story.SelectSingleNode("story/page[@number='1']/@layoutType").Value);
			Assert.Equal(2, story.SelectNodes("story/page").Count);
			Texture2D picture = new Texture2D(2, 2);
			picture.LoadImage(File.ReadAllBytes(StoryManager.instance.GetImageFilePath(id, 1, ".jpg")));
			Assert.Equal(12, picture.width);
			Assert.False(File.Exists(StoryManager.instance.GetImageFilePath(id, 2, ".jpg")));
			Assert.Null(Tile<MelmeVioPageSwipeMenuItem>(t => t.pageData != null && t.pageData.PageNum == 2));
		}

		[Fact]
		public void ACharactersPoseChosenFromTheToolsListIsPlacedInTheCellAndSelected()
		{
			string id = SaveStory(Page(0, "Page0"), Page(1, "Page2"));
			OpenPage(id, 1, 1);
			Run("tap asset_menu_btn", "wait 1", "tap Tools/ToolHolder/Tools/characters", "wait 3");
			Assert.Equal("StoryCreator_AssetList", Engine.LoadedScene);

			Engine.Tap(Tile<MelmeVioSwipeMenuItem>(t => t.id == "doctor1").gameObject);
			Run("wait 3");
			// The first tap opens the character's poses, and the second picks pose 2 by asset
			// name.
			Engine.Tap(Tile<MelmeVioSwipeMenuItem>(t => t.assetData != null && t.assetData.assetName == "characters/doctor1_pose2.png").gameObject);
			Run("wait 3");

			Assert.Equal("StoryCreator_Editor", Engine.LoadedScene);
			CALVOZOCanvasSprite placed = Cell(1).transform.Find("Sprite").GetComponent<CALVOZOCanvasSprite>();
			Assert.Equal("characters/doctor1_pose2.png", placed.AssetName);
			// The placed sprite is selected at once in the transform tool.
			Assert.Same(placed, Tool().CurrentTarget);
		}

		[Fact]
		public void ALockedAssetCannotBeTaken()
		{
			string id = SaveStory(Page(0, "Page0"));
			OpenPage(id, 0);
			Run("tap asset_menu_btn", "wait 1", "tap Tools/ToolHolder/Tools/backgrounds", "wait 3");
			Engine.Tap(Tile<MelmeVioSwipeMenuItem>(t => t.id == "bg_castle").gameObject);
			Run("wait 2");
			// Tapping the locked bg_castle leaves the asset list open, so nothing is placed.
			Assert.Equal("StoryCreator_AssetList", Engine.LoadedScene);
		}

		[Fact]
		public void ACellOfTwentyItemsTakesNoMore()
		{
			string items = "";
			// Twenty sprites at x 0, 10, …, 190; the Replace below merges their cell elements into
			// a single Cell0.
			for (int i = 0; i < 20; i++) items += Sprite("Cell0", "Prop", "props/prop_key.png", i * 10, 0);
			string id = SaveStory(Page(0, "Page0", items.Replace("</cell><cell name=\"Cell0\">", "")));
			OpenPage(id, 0);
			Assert.Equal(20, Cell(0).Items.Count);

			Run("tap asset_menu_btn", "wait 1");
			// At twenty items, the asset menu button shows an alert and the editor stays open.
			Assert.NotNull(Program.Lookup("SB_AlertPopup_Prefab(Clone)"));
			Assert.Equal("StoryCreator_Editor", Engine.LoadedScene);
		}

		[Fact]
		public void ASelectedItemMovesScalesAndTurnsFlipsDuplicatesAndGoes()
		{
			string id = SaveStory(Page(0, "Page0"), Page(1, "Page2", Sprite("Cell0", "Doctor", "characters/doctor1_pose1.png", 0, 0)));
			OpenPage(id, 1, 0);
			CALVOZOCanvasSprite doctor = Cell(0).transform.Find("Sprite").GetComponent<CALVOZOCanvasSprite>();
			Click(doctor.transform.position);
			Assert.Same(doctor, Tool().CurrentTarget);

			Vector3 start = doctor.transform.position;
			Drag(start, start + new Vector3(40f, 20f, 0f));
			// A drag moves the item by the same world offset, compared exactly.
			Assert.Equal(start + new Vector3(40f, 20f, 0f), doctor.transform.position);

			// the corner handle taken twice as far out, a quarter turn round
			Transform handle = Tool().transform.Find("HandleBR");
			Vector3 centre = doctor.transform.position, corner = handle.position - centre;
			// The corner offset (x, y) turned to (-y, x) and doubled should give scale 2 and a 90°
			// turn, checked to 1 and 0 decimal places.
			Drag(handle.position, centre + new Vector3(-corner.y, corner.x, 0f) * 2f);
			Assert.Equal(2f, doctor.Scale.x, 1);
			Assert.Equal(90f, doctor.Rotation, 0);

			Click(doctor.transform.position);
			Run("wait 1", "tap SpriteEditorBtnsContainer/SpriteEditorBtns/item_flipx_btn", "wait 1");
			// Flipping shows as a negative x scale.
			Assert.True(doctor.Scale.x < 0);
			Run("tap SpriteEditorBtnsContainer/SpriteEditorBtns/item_duplicate_btn", "wait 1");
			Assert.Equal(2, Cell(0).Items.Count);
			Run("tap SpriteEditorBtnsContainer/SpriteEditorBtns/item_delete_btn", "wait 1");
			Assert.Single(Cell(0).Items);
		}

		[Fact]
		public void TheTextTypedIntoABubbleIsSavedWhenTheCellIsLeftAndComesBackWithThePage()
		{
			string id = SaveStory(Page(0, "Page0"), Page(1, "Page2", Sprite("Cell1", "SpeechBubble", "speech/speech_round.png", 100, 50, "Hello")));
			OpenPage(id, 1, 1);
			CALVOZOCanvasSprite bubble = Cell(1).transform.Find("Speech").GetComponent<CALVOZOCanvasSprite>();
			Click(bubble.transform.position);
			Run("tap SpriteEditorBtnsContainer/SpriteEditorBtns/item_text_btn", "wait 1");
			// Two deletes turn "Hello" into "Hel", and P makes "HelP"; back_btn leaves the cell,
			// which saves it.
			Run("tap " + Keys + "delete", "tap " + Keys + "delete", "tap " + Keys + "P", "tap " + Keys + "done", "wait 1", "tap back_btn", "wait 2");

			XmlNode saved = SavedStory(id).SelectSingleNode("story/page[@number='1']/cell[@name='Cell1']/sprite");
			Assert.Equal("HelP", saved.SelectSingleNode("text").InnerText);
			// Editing text does not change the saved x position of 100.
			Assert.Equal("100", saved.SelectSingleNode("position/@x").Value);

			Run("tap tick_btn", "wait 2");
			Engine.Tap(Tile<MelmeVioPageSwipeMenuItem>(t => t.pageData != null && t.pageData.PageNum == 1).gameObject);
			Run("wait 2");
			CALVOZOCanvasSprite reloaded = Cell(1).transform.Find("Speech").GetComponent<CALVOZOCanvasSprite>();
			Assert.Equal(new Vector2(100, 50), reloaded.Position);
			// After reopening the page, the bubble's position and text are read back from the
			// saved story.
			Assert.Equal("HelP", reloaded.transform.GetChild(0).GetComponent<Text>().text);
		}

		[Fact]
		public void ADuplicatedBubbleKeepsItsOwnText()
		{
			string id = SaveStory(Page(0, "Page0"), Page(1, "Page2", Sprite("Cell1", "SpeechBubble", "speech/speech_round.png", 0, 0, "Hi")));
			OpenPage(id, 1, 1);
			Click(Cell(1).transform.Find("Speech").position);
			Run("tap SpriteEditorBtnsContainer/SpriteEditorBtns/item_duplicate_btn", "wait 1", "tap SpriteEditorBtnsContainer/SpriteEditorBtns/item_text_btn", "wait 1");
			Run("tap " + Keys + "O", "tap " + Keys + "done", "wait 1", "tap back_btn", "wait 2");

			XmlNodeList texts = SavedStory(id).SelectNodes("story/page[@number='1']/cell[@name='Cell1']/sprite/text");
			// The O is typed into the copy, which is selected after duplicating, so the original
			// saves "Hi" and the copy "HiO".
			Assert.Equal(new[] { "Hi", "HiO" }, new[] { texts[0].InnerText, texts[1].InnerText });
		}

		[Fact]
		public void ASoundChosenBecomesTheCellsOneSoundEffect()
		{
			string id = SaveStory(Page(0, "Page0", Sprite("Cell0", "SoundEffect", "sounds/sfx_boing.mp3", 0, 0)));
			OpenPage(id, 0);
			Run("tap asset_menu_btn", "wait 1", "tap Tools/ToolHolder/Tools/sounds", "wait 3");
			Assert.Equal("StoryCreator_SoundAssetList", Engine.LoadedScene);
			Engine.Tap(Tile<MelmeVioSoundSwipeMenuItem>(t => t.assetData != null && t.assetData.id == "sfx_boing").gameObject);
			Run("wait 1", "tap tick_btn", "wait 3");

			Assert.Equal("StoryCreator_Editor", Engine.LoadedScene);
			// The cell already held sfx_boing; choosing it again leaves one SoundEffect sprite on
			// screen and, below, one in the file.
			Assert.Single(Array.FindAll(Cell(0).GetComponentsInChildren<CALVOZOCanvasSprite>(), s => s.name == "SoundEffect"));
			Run("tap back_btn", "wait 2");
			Assert.Equal(1, SavedStory(id).SelectNodes("story/page/cell/sprite[type='SoundEffect']").Count);
		}

		[Fact]
		public void AnItemAddedToACellThatHoldsASoundEffectCountsAsLoadingUntilItsPictureComes()
		{
			string id = SaveStory(Page(0, "Page0", Sprite("Cell0", "SoundEffect", "sounds/sfx_boing.mp3", 0, 0)));
			OpenPage(id, 0);
			// A cell holding only a sound effect counts as loaded.
			Assert.True(Cell(0).SpritesLoaded());

			Cell(0).AddAsset(MelmeVioPackManager.instance.GetPackAssetList(MelmeVioAssetType.Prop, "props/prop_key.png")[0]);
			// A new item counts as loading until a short run lets its picture arrive.
			Assert.False(Cell(0).SpritesLoaded());
			Run("wait 0.1");
			Assert.True(Cell(0).SpritesLoaded());
		}

		[Fact]
		public void WithNoPropsInThePackThePropsToolStillListsTheEffects()
		{
			string id = SaveStory(Page(0, "Page0"));
			OpenPage(id, 0);
			XmlDocument pack = SB_LocalPackManager.instance.GetPackXML(SB_PackManager.instance.DefaultPackId);
			// The default pack's props node is removed and saved after the page opens, before the
			// props tool reads it.
			pack.DocumentElement.RemoveChild(pack.SelectSingleNode("pack/props"));
			SB_LocalPackManager.instance.SavePackXML(SB_PackManager.instance.DefaultPackId, pack);

			Run("tap asset_menu_btn", "wait 1", "tap Tools/ToolHolder/Tools/props", "wait 3");
			Assert.Equal("StoryCreator_AssetList", Engine.LoadedScene);
			Assert.NotNull(Tile<MelmeVioSwipeMenuItem>(t => t.assetData != null && t.assetData.id == "fx_bang"));
		}

		[Fact]
		public void OnADeviceThatWritesADecimalCommaAnItemsPlaceIsReadAndSavedWithADecimalPoint()
		{
			string id = SaveStory(Page(0, "Page0", Sprite("Cell0", "Prop", "props/prop_key.png", 12.5f, 0)));
			// The story was saved before this change, so its XML holds 12.5 with a point.
			CultureInfo.CurrentCulture = new CultureInfo("de-DE");
			OpenPage(id, 0);
			Assert.Equal(12.5f, Cell(0).transform.Find("Sprite").GetComponent<CALVOZOCanvasSprite>().Position.x);
			Run("tap back_btn", "wait 2");
			// Saving under de-DE still writes "12.5", not "12,5".
			Assert.Equal("12.5", SavedStory(id).SelectSingleNode("story/page/cell/sprite/position/@x").Value);
		}

		[Fact]
		public void DeletingAStoryRemovesItsFolderAndItsTile()
		{
			string id = SaveStory(Page(0, "Page0"));
			OpenCreator();
			Engine.Tap(Tile<MelmeVioStorySwipeMenuItem>(t => t.storyID == id).transform.Find("btn_delete").gameObject);
			Run("wait 1", "tap ConfirmPopup/PopupHolder/DeleteYesBtn", "wait 1");

			// Deleting a story removes its folder and its tile.
			Assert.False(Directory.Exists(StoryManager.instance.GetFilePath(id)));
			Assert.Null(Tile<MelmeVioStorySwipeMenuItem>(t => t.storyID == id));
		}

		[Fact]
		public void DeletingBothStoriesOnTheSecondPageLeavesTheFirstPageInUse()
		{
			string[] ids = new string[6];
			for (int i = 0; i < ids.Length; i++) ids[i] = SaveStory(Page(0, "Page0"));
			OpenCreator();
			Run("tap SwipeMenu/NextArrow", "wait 1");
			// The second menu page must hold ids[4] and ids[5], which are deleted last first;
			// afterwards the first page's stories must still open.
			for (int i = 5; i >= 4; i--)
			{
				Engine.Tap(Tile<MelmeVioStorySwipeMenuItem>(t => t.storyID == ids[i]).transform.Find("btn_delete").gameObject);
				Run("wait 1", "tap ConfirmPopup/PopupHolder/DeleteYesBtn", "wait 1");
			}

			Assert.False(Directory.Exists(StoryManager.instance.GetFilePath(ids[4])));
			Engine.Tap(Tile<MelmeVioStorySwipeMenuItem>(t => t.storyID == ids[0]).gameObject);
			Run("wait 2");
			Assert.Equal("StoryCreator_PickPageMenu", Engine.LoadedScene);
		}

		[Fact]
		public void ATweenStartedAgainOnItsItemRunsItsWholeTime()
		{
			GameObject item = new GameObject("Item");
			SB_TweenedItem tween = item.AddComponent<SB_TweenedItem>();
			tween.MoveTo(new Vector3(100f, 0f, 0f), 1f);
			Run("wait 0.5");
			// The first move is halfway to 100 after 0.5 s; restarting toward 0 over a full second
			// from there gives 25 after another 0.5 s.
			tween.MoveTo(Vector3.zero, 1f);
			Run("wait 0.5");
			Assert.Equal(25f, item.transform.position.x, 0);
		}

		[Fact]
		public void PreviewOpensTheStoryInTheReader()
		{
			string id = SaveStory(Page(0, "Page0"));
			OpenCreator();
			Engine.Tap(Tile<MelmeVioStorySwipeMenuItem>(t => t.storyID == id).gameObject);
			Run("wait 2", "tap preview_btn", "wait 1");

			Assert.Equal(id, ValnoNor.MelmeVio.Games.StoryReader.GameConfig.STORY_READER_SETTINGS.StoryID);
			if (Engine.HasScene("StoryReader")) Assert.Equal("StoryReader", Engine.LoadedScene);
			else Assert.Contains("Level 'StoryReader' (-1) couldn't be loaded", Output.ToString());
		}

		[Fact]
		public void ASpritesWidthOrHeightSetWhileItIsScaledKeepsItsOtherSide()
		{
			CALVOZOCanvasSprite sprite = CALVOZOSpriteMaker.CreateCanvasSprite(new GameObject("Cell"), "Sprite");
			sprite.Width = 100f;
			sprite.Height = 50f;
			sprite.Scale = new Vector2(2f, -2f);
			// With scale (2, -2), setting Width keeps Height at 100, which is 50 times the size of
			// the y scale, and setting Height 40 gives Width 160, which is 80 × 2.
			sprite.Width = 80f;
			Assert.Equal(100f, sprite.Height);
			sprite.Height = 40f;
			Assert.Equal(160f, sprite.Width);
		}

		[Fact]
		public void ASpritesRecordKeepsItsEightFieldsWhereDecimalsTakeAComma()
		{
			CultureInfo.CurrentCulture = new CultureInfo("de-DE");
			CALVOZOCanvasSprite sprite = CALVOZOSpriteMaker.CreateCanvasSprite(new GameObject("Cell"), "Sprite");
			sprite.Scale = new Vector2(1.5f, 1.5f);
			// Under de-DE, 1.5 could print as "1,5"; the record must still split on commas into
			// exactly eight fields.
			Assert.Equal(8, sprite.ToString().Split(',').Length);
		}

		[Fact]
		public void AScreenGrabIntoAMeshRaisesItsEventOnceAndNeedsNoListener()
		{
			int raised = 0;
			Action<Texture2D> count = tex => raised++;
			// The first pass has no listener and must finish without error; the second raises the
			// event once.
			for (int listeners = 0; listeners < 2; listeners++)
			{
				if (listeners == 1) ScreenGrab.OnPixelsCopied += count;
				IEnumerator grab = ScreenGrab.CopyPixelsIntoMesh(new Rect(0f, 0f, 8f, 8f), null, 0, 0, TextureFormat.ARGB32, true);
				// The grab is a coroutine, so it is stepped to the end by hand here.
				while (grab.MoveNext()) { }
			}
			// The static event keeps its listeners, so this one is removed before other tests run.
			ScreenGrab.OnPixelsCopied -= count;
			Assert.Equal(1, raised);
		}
	}
}
