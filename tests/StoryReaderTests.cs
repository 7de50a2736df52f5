/*
 * Drives the comic picker and reader scenes through the host engine, the way a child would use
 * them. The constructor selects profile 1, loads the splash scene, starts the default pack check
 * and runs the engine for two seconds before each test body. Helpers save comics as user stories
 * and open the reader with its static settings. Others find nodes, read speech text, check that a
 * cell is centred and answer the parental gate. The last two tests register the older StoryReader
 * class under its own scene name, then check number parsing under a comma-decimal culture and page
 * loading while the pack is still installing.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using Host;
using UnityEngine;
using UnityEngine.UI;
using ValnoNor.Base;
using ValnoNor.InAppPurchasing.Local;
using ValnoNor.InAppPurchasing.Shop;
using ValnoNor.MelmeVio.Games.StoryCreator;
using ValnoNor.CALVOZO;
using ValnoNor.Scenes;
using ValnoNor.Sound;
using ValnoNor.UI.SwipeMenu;
using ValnoNor.User;
using Xunit;
using ReaderConfig = ValnoNor.MelmeVio.Games.StoryReader.GameConfig;
using OlderReader = ValnoNor.MelmeVio.Games.StoryReader.StoryReader;

namespace Tests
{
	public class StoryReaderTests : HostTest
	{
		const string Popup = "ConfirmPopup/PopupHolder/";
		const string Gate = "SB_GatingPopup_Prefab(Clone)/panel/";

		readonly StoryManager _stories = StoryManager.instance;

		public StoryReaderTests()
		{
			SB_UserProfileManager.instance.CurrentProfile = SB_UserProfileManager.instance.GetProfileVO(1);
			Load("Splash");
			MelmeVioPackManager.instance.CheckDefaultPackInstalled(Scene<SB_SplashScene>());
			Engine.Run(2f);
		}

		/// <summary>A comic of the child's own, saved as the story creator saves it, here a copy of a bundled chapter.</summary>
		string SaveOwnComic(string text)
		{
			string id = _stories.GenerateUniqueName();
			_stories.SaveStory(text, id);
			return id;
		}

		/// <summary>
		/// Reads the raw text of a bundled chapter, so a copy can be saved as the child's own comic
		/// with identical pages.
		/// </summary>
		string ChapterText(string id) { return File.ReadAllText(_stories.GetStoryXMLByID(id).FullName); }

		/// <summary>Opens the reader on a story as the picker does, and waits until it shows the first cell.</summary>
		void Read(string id)
		{
			// The settings are static and shared between scenes, so they are reset before the id
			// and file are set. Without the reset, flags from an earlier open could carry into
			// this one.
			ReaderConfig.STORY_READER_SETTINGS.Reset();
			ReaderConfig.STORY_READER_SETTINGS.StoryID = id;
			ReaderConfig.STORY_READER_SETTINGS.StoryFile = _stories.GetStoryXMLByID(id).FullName;
			Load("StoryReader");
			Engine.Run(2f);
		}

		static Transform Page(int n) { return Program.Lookup("StoryPages").transform.GetChild(n); }

		static string TextAt(string path) { return Program.Lookup(path).GetComponent<Text>().text; }

		static string SpeechOf(Transform cell) { return cell.Find("Speech").GetComponentInChildren<Text>().text; }

		/// <summary>Whether the reader is zoomed onto the cell: the cell's centre sits at the screen's centre.</summary>
		static bool Centred(Transform cell) { return Mathf.Abs(cell.position.x) < 1f && Mathf.Abs(cell.position.y) < 1f; }

		/// <summary>
		/// The end-of-story popup counts as shown once its Animator has reached the AnimOn state.
		/// </summary>
		static bool EndPopupShown() { return Program.Lookup("ConfirmPopup").GetComponent<Animator>().currentState == "AnimOn"; }

		void ReadToEnd()
		{
			// Taps next and waits 1.5 seconds per step, stopping as soon as the end popup appears.
			// The cap of ten steps bounds the loop if the popup never shows.
			for (int i = 0; i < 10 && !EndPopupShown(); i++) Run("tap btn_next_cell", "wait 1.5");
		}

		void PassGate()
		{
			Run("tap " + Gate + "step1/step1_tick_btn");
			// The gate shows two numbers and an operator. If the multiply node is active, the
			// answer is the product; otherwise it is integer division. For example, 12 and 3 with
			// multiply hidden gives 4.
			int num1 = int.Parse(TextAt(Gate + "step2/question/num1")), num2 = int.Parse(TextAt(Gate + "step2/question/num2"));
			int answer = Program.Lookup(Gate + "step2/question/operator/multiply").activeSelf ? num1 * num2 : num1 / num2;
			// Types the answer one digit at a time: 36 taps input_3, then input_6.
			foreach (char digit in answer.ToString()) Run("tap " + Gate + "step2/input_buttons/input_" + digit);
			Run("tap " + Gate + "step2/tick_btn", "wait 1");
		}

		/// <summary>A saved comic of these pages, each "layout:cell,type,file,x,scale;..." with its sprites.</summary>
		string SaveComic(params string[] pages)
		{
			string xml = "<story>";
			for (int n = 0; n < pages.Length; n++)
			{
				// Each page string splits on ':' into layout and sprites, then on ';' into
				// sprites, then on ',' into cell, type, file, x and scale. For example,
				// "Page0:Cell0,Prop,props/prop_key.png,12.5,1.5" becomes page number 0 with layout
				// Page0, holding a Prop at x 12.5, y 0 and scale 1.5 on both axes.
				string[] parts = pages[n].Split(':');
				// The page number is the argument's index, not the layout name. So "Page2:..."
				// passed second is saved as page number 1.
				xml += "<page number=\"" + n + "\" layoutType=\"" + parts[0] + "\">";
				foreach (string sprite in parts[1].Split(';'))
				{
					string[] fields = sprite.Split(',');
					// Each sprite gets its own cell element named after its cell field, with a
					// fixed 64 by 64 size and zero y and rotation.
					xml += "<cell name=\"" + fields[0] + "\"><sprite><cell>" + fields[0] + "</cell><type>" + fields[1] + "</type><asset file=\"" + fields[2] + "\"/><size width=\"64\" height=\"64\"/>"
						+ "<position x=\"" + fields[3] + "\" y=\"0\"/><rotation z=\"0\"/><scale x=\"" + fields[4] + "\" y=\"" + fields[4] + "\"/></sprite></cell>";
				}
				xml += "</page>";
			}
			return SaveOwnComic(xml + "</story>");
		}

		/// <summary>Opens the older reader class, which no scene uses, on a story as the reader scene is opened.</summary>
		void OpenInOlderReader(string id)
		{
			// Builds a scene from the StoryReader skeleton with the older reader class as its
			// component. The level is loaded without running the engine, so callers choose when
			// frames advance.
			Engine.RegisterScene("OlderStoryReader", Skeletons.ForScene("StoryReader", typeof(OlderReader)));
			ReaderConfig.STORY_READER_SETTINGS.Reset();
			ReaderConfig.STORY_READER_SETTINGS.StoryID = id;
			ReaderConfig.STORY_READER_SETTINGS.StoryFile = _stories.GetStoryXMLByID(id).FullName;
			Engine.LoadLevel("OlderStoryReader");
		}

		static CALVOZOCanvasSprite[] SpritesIn(Transform cell) { return cell.GetComponentsInChildren<CALVOZOCanvasSprite>(); }

		static void Swipe(float fromX, float toX)
		{
			// The y of 384 and the click offsets in the picker test treat (512, 384) as the screen
			// centre. Centred relies on this, since a centred cell sits near world position zero.
			Engine.SetMouse(fromX, 384f, true);
			// One engine step after each mouse change lets press, move and release be seen as
			// separate frames, which makes a drag.
			Engine.Step();
			Engine.SetMouse(toX, 384f, true);
			Engine.Step();
			Engine.SetMouse(toX, 384f, false);
			Engine.Step();
		}

		[Fact]
		public void PickListsPremadeAndOwnComicsInTwoPageSetsAndATapOpensTheReaderWithThatStory()
		{
			string own = SaveOwnComic(ChapterText("/robot_1"));
			Load("StoryReader_PickStoryMenu");

			SwipeMenuPage[] pages = Program.Lookup("SwipeMenu/Pages").GetComponentsInChildren<SwipeMenuPage>();
			// Collects the story ids of every menu item on the pages of one page set. The tests
			// expect premade chapters in set 0 and the child's own comics in set 1.
			Func<int, string[]> ids = set => pages.Where(p => p.pageSetID == set)
				.SelectMany(p => p.GetComponentsInChildren<MelmeVioStorySwipeMenuItem>()).Select(t => t.storyID).ToArray();
			Assert.Contains("/robot_1", ids(0));
			Assert.Contains("/robot_2", ids(0));
			Assert.Equal(new[] { own }, ids(1));
			Assert.Equal("Comics", TextAt("title/label"));
			MelmeVioStorySwipeMenuItem cover = pages[0].GetComponentsInChildren<MelmeVioStorySwipeMenuItem>().First(t => t.storyID == "/robot_1");
			Assert.True(cover.transform.Find("Content").GetComponentInChildren<CALVOZOScaledSprite>().LoadedSuccessfully);

			// Dragging from right to left moves to the last page, where the title switches to the
			// own-comics set.
			Run("wait 2", "drag 900 384 100 384", "wait 1");
			Assert.Equal("My comics", TextAt("title/label"));
			MelmeVioStorySwipeMenuItem tile = pages.Last().GetComponentInChildren<MelmeVioStorySwipeMenuItem>();
			// The tile's position is its offset from the screen centre, so adding 512 and 384
			// turns it into screen coordinates for the click.
			Run("click " + (512 + tile.transform.position.x) + " " + (384 + tile.transform.position.y), "wait 2");

			Assert.Equal("StoryReader", Engine.LoadedScene);
			Assert.Equal(own, ReaderConfig.STORY_READER_SETTINGS.StoryID);
			Assert.Equal("The Robot's Return", SpeechOf(Page(0).Find("Cell0")));
		}

		[Fact]
		public void WithNoComicsThePickerSaysSo()
		{
			string streamingAssets = Engine.StreamingAssetsRoot;
			Engine.StreamingAssetsRoot = Path.Combine(Data, "StreamingAssets");
			try
			{
				// Only the scene load runs against the empty assets root. The root is restored
				// before the assertions, so a failing assertion cannot leave it changed.
				Load("StoryReader_PickStoryMenu");
			}
			finally
			{
				Engine.StreamingAssetsRoot = streamingAssets;
			}
			Assert.Equal("No comics found. Make one in Make a Comic!", TextAt("Message"));
			Assert.Equal(0, Engine.SceneRoot.transform.Find("SwipeMenu/Pages").childCount);
		}

		[Fact]
		public void ReadingZoomsCellByCellAndPageByPagePlayingEachCellsSoundAndReadAgainRestarts()
		{
			Read(SaveOwnComic(ChapterText("/robot_1")));
			Assert.True(Page(0).Find("Cell0/Background").GetComponent<CALVOZOCanvasSprite>().LoadedSuccessfully);
			Assert.Equal("The Robot's Return", SpeechOf(Page(0).Find("Cell0")));
			Assert.True(Centred(Page(0).Find("Cell0")));
			Assert.False(Page(1).gameObject.activeSelf);

			// Cell sounds are checked on sound channel 7. Its clip name shows which sound the last
			// cell played.
			AudioSource channel = SB_SoundManager.instance.GetSoundChannel(7);
			Run("tap btn_next_cell", "wait 1.5");
			Assert.True(Centred(Page(1).Find("Cell0")));
			Assert.Equal("sfx_boing", channel.clip.name);

			// Clearing the clip shows whether the next cell plays a sound at all. Cell1 leaves it
			// null, so it has none.
			channel.clip = null;
			Run("tap btn_next_cell", "wait 1");
			Assert.True(Centred(Page(1).Find("Cell1")));
			Assert.Equal("MARCH! MARCH! MARCH!", SpeechOf(Page(1).Find("Cell1")));
			Assert.Null(channel.clip);
			// Dragging left to right goes back one cell, and returning to Cell0 plays its sound
			// again.
			Run("drag 300 384 700 384", "wait 1");
			Assert.True(Centred(Page(1).Find("Cell0")));
			Assert.Equal("sfx_boing", channel.clip.name);

			// The opposite drag moves forward to the last cell, and one more tap past it brings up
			// the end popup.
			Run("drag 700 384 300 384", "wait 1", "tap btn_next_cell", "wait 1");
			Assert.True(EndPopupShown());
			Assert.Equal("The end!" + Environment.NewLine + "Read your comic again?", TextAt(Popup + "Text"));
			Run("tap " + Popup + "ConfirmYesBtn", "wait 2");
			Assert.True(Page(0).gameObject.activeSelf);
			Assert.True(Centred(Page(0).Find("Cell0")));
		}

		[Fact]
		public void AChapterOffersTheNextOnTheDeviceOrTheShopThroughTheGateAndNoGoesBackToThePicker()
		{
			// Reaching the end of the last chapter and answering No returns to the picker.
			Read("/robot_2");
			ReadToEnd();
			Run("tap " + Popup + "ConfirmNoBtn", "wait 2");
			Assert.Equal("StoryReader_PickStoryMenu", Engine.LoadedScene);

			Read("/robot_1");
			ReadToEnd();
			Assert.Equal("Read the next chapter?", TextAt(Popup + "Text"));
			// Answering Yes on robot_1 opens robot_2 directly, because that chapter is present
			// among the bundled stories.
			Run("tap " + Popup + "ConfirmYesBtn", "wait 2.5");
			Assert.Equal("/robot_2", ReaderConfig.STORY_READER_SETTINGS.StoryID);
			Assert.Equal("The Robot's Return: Chapter 2", SpeechOf(Page(0).Find("Cell0")));

			ReadToEnd();
			// At the end of robot_2 the popup offers the shop instead of another chapter. Yes
			// opens the gate, and passing it loads the shop deep-linked to page 0.
			Assert.Equal("Get the next chapter in the shop?", TextAt(Popup + "Text"));
			Run("tap " + Popup + "ConfirmYesBtn", "wait 0.5");
			PassGate();
			Assert.Equal("ShopScene_Menu", Engine.LoadedScene);
			Assert.Equal(0, SB_BaseScene.SCENE_CONFIG_OBJECT.GetValue("MenuDeeplinkToPage"));
		}

		[Fact]
		public void APreviewFromTheStoryCreatorReadsTheStoryAndBackReturnsToItsPagePicker()
		{
			string own = SaveOwnComic(ChapterText("/robot_1"));
			// Sets the profile's tutorial number one past the Complete step before the creator's
			// picker is opened.
			SB_UserProfileManager.instance.CurrentProfile.tutorialNum = TutorialScene.GetTutorialNum("Complete") + 1;
			Load("StoryCreator_PickStoryMenu");
			Engine.Tap(Engine.SceneRoot.GetComponentsInChildren<MelmeVioStorySwipeMenuItem>().First(t => t.storyID == own).gameObject);
			Run("wait 2", "tap preview_btn", "wait 3");
			Assert.Equal("StoryReader", Engine.LoadedScene);
			// Preview mode is only visible in the logged output, so the test checks the captured
			// log.
			Assert.Contains("PREVIEW MODE", Output.ToString());
			Assert.True(Centred(Page(0).Find("Cell0")));

			Run("tap UIControls/ui_back_btn", "wait 1");
			Assert.Equal("StoryCreator_PickPageMenu", Engine.LoadedScene);
		}

		[Fact]
		public void AStoryFileThatCannotBeReadShowsTheErrorTextInsteadOfPages()
		{
			// An empty string is saved as the story file. The reader shows the error text, builds
			// no pages and hides the loader.
			Read(SaveOwnComic(string.Empty));
			Assert.Equal("This comic could not be loaded.", TextAt("Message"));
			Assert.Equal(0, Engine.SceneRoot.transform.Find("StoryPages").childCount);
			Assert.False(Program.Lookup("Loader").activeSelf);
		}

		[Fact]
		public void AfterTheGateIsClosedOnTheEndPopupGoingBackStaysInTheStory()
		{
			Read("/robot_2");
			ReadToEnd();
			// Yes on robot_2's end popup opens the gate, which is closed straight away. The four
			// backward drags then show that the reader still takes input and ends on the first
			// cell of page 0.
			Run("tap " + Popup + "ConfirmYesBtn", "wait 0.5", "tap " + Gate + "close_btn", "wait 0.5");
			for (int i = 0; i < 4; i++) Run("drag 300 384 700 384", "wait 1.5");
			Assert.True(Page(0).gameObject.activeSelf);
			Assert.True(Centred(Page(0).Find("Cell0")));
		}

		[Fact]
		public void TheOlderReaderReadsPlacesWithADecimalPointOnADeviceThatWritesADecimalComma()
		{
			string id = SaveComic("Page0:Cell0,Prop,props/prop_key.png,12.5,1.5");
			// The German culture writes decimals with a comma. The saved XML uses a point, so 12.5
			// must not be read as some other value.
			CultureInfo.CurrentCulture = new CultureInfo("de-DE");
			OpenInOlderReader(id);
			Engine.Run(1f);
			CALVOZOCanvasSprite prop = Assert.Single(SpritesIn(Page(0).Find("Cell0")));
			Assert.Equal(12.5f, prop.Position.x);
			Assert.Equal(1.5f, prop.Scale.x);
		}

		[Fact]
		public void InTheOlderReaderAPageTurnedToWhileThePackStillInstallsGetsOnlyItsOwnItemsInTheirOwnPlaces()
		{
			string id = SaveComic("Page0:Cell0,Prop,props/prop_key.png,10,1", "Page2:Cell0,Prop,props/prop_box.png,20,1;Cell1,VisualEffect,effects/fx_bang.png,30,1");
			// the first run: the default pack installs while the comic opens, and a child turns the page at once
			SB_LocalPackManager.instance.DeletePackXML(SB_PackManager.instance.DefaultPackId);
			OpenInOlderReader(id);
			MelmeVioPackManager.instance.CheckDefaultPackInstalled(Scene<OlderReader>());
			Engine.Run(0.1f);
			// Two right-to-left swipes turn the page forward while the install is still running,
			// which the next assertion confirms.
			Swipe(700f, 300f);
			Swipe(700f, 300f);
			Assert.False(MelmeVioPackManager.instance.DefaultPackInstalled());
			Engine.Run(1f);

			// Lists each sprite in a cell as asset@x, joined by spaces. This shows both which
			// items a cell got and where they were placed.
			Func<Transform, string> items = cell => string.Join(" ", SpritesIn(cell).Select(s => s.AssetName + "@" + s.Position.x));
			Assert.Equal("props/prop_key.png@10", items(Page(0).Find("Cell0")));
			Assert.Equal("props/prop_box.png@20", items(Page(1).Find("Cell0")));
			Assert.Equal("effects/fx_bang.png@30", items(Page(1).Find("Cell1")));
		}
	}
}
