/*
 * Drives the colouring game through its scenes with scripted taps, clicks and drags, then checks
 * the results. Each test starts from the constructor's state: splash scene run, default pack
 * installed, profile 1 selected. Results are read back as the PNG pages saved under the data
 * folder, or as the pixels of the drawing area's sprite texture.
 */
using System.Collections.Generic;
using System.IO;
using Host;
using UnityEngine;
using UnityEngine.UI;
using ValnoNor;
using ValnoNor.Base;
using ValnoNor.Games.Colouring;
using GameConfig = ValnoNor.Games.Colouring.GameConfig;
using ValnoNor.MelmeVio.Games.StoryCreator;
using ValnoNor.Scenes;
using ValnoNor.User;
using Xunit;

namespace Tests
{
	public class ColouringTests : HostTest
	{
		/// <summary>
		/// Path prefix of the grown-ups gate popup's panel, shared by the gate steps below.
		/// </summary>
		const string Gate = "SB_GatingPopup_Prefab(Clone)/panel/";
		const string Picture = "Game/Drawing/DrawAreas/DrawingArea1/DrawingArea";
		/// <summary>
		/// The red the red swatch paints with; it is compared through Near, so a small rounding in
		/// the saved file still matches.
		/// </summary>
		static readonly Color Red = new Color(0.85098040100000003f, 0.0f, 0.22745098270000001f);

		public ColouringTests()
		{
			// These statics outlive a test instance, so a scene config or next-scene name left by
			// an earlier test would leak into this one.
			SB_BaseScene.SCENE_CONFIG_OBJECT = null;
			GameConfig.USER_SCENE_CONFIG_OBJECT = null;
			SB_Globals.nextSceneName = string.Empty;
			Load("Splash");
			MelmeVioPackManager.instance.CheckDefaultPackInstalled(Scene<SB_SplashScene>());
			Engine.Run(2f);
			SB_UserProfileManager.instance.CurrentProfile = SB_UserProfileManager.instance.GetProfileVO(1);
		}

		/// <summary>The menu, then a tap on the first tile (colour_rocket): the colouring scene.</summary>
		void OpenRocket()
		{
			Load("ColouringMenu");
			Run("click 340 470", "wait 2");
		}

		/// <summary>Red across the middle of the picture with the third brush, then the eraser down its centre.</summary>
		void Paint()
		{
			// Screen centre is (512, 384): the red stroke runs 30 px either side of it, and the
			// eraser crosses it vertically at the centre.
			Run("tap Game/Colours/red", "tap Game/Tools/Tool3", "drag 482 384 542 384",
			    "tap Game/Colours/eraser", "drag 512 354 512 414", "wait 0.5");
		}

		/// <summary>A saved page file of the colourin folder.</summary>
		Texture2D Png(string name)
		{
			Texture2D tex = new Texture2D(1, 1);
			// Data is the test data root; saved pages sit in its assets/colourin folder.
			tex.LoadImage(File.ReadAllBytes(Path.Combine(Data, "assets", "colourin", name)));
			return tex;
		}

		/// <summary>
		/// Each channel must be within 0.01; the message shows both colours in the RGBA format.
		/// </summary>
		static void Near(Color expected, Color actual)
		{
			Assert.True(Mathf.Abs(expected.r - actual.r) < 0.01f && Mathf.Abs(expected.g - actual.g) < 0.01f
			            && Mathf.Abs(expected.b - actual.b) < 0.01f && Mathf.Abs(expected.a - actual.a) < 0.01f, expected + " != " + actual);
		}

		[Fact]
		public void TheMenuListsThePagesUnlockedFirstAndOnlyAnUnlockedOneOpens()
		{
			Load("ColouringMenu");
			List<string> tiles = new List<string>();
			// Children of the first swipe page, in order; a tile counts as locked when its Lock
			// child is active.
			foreach (Transform tile in Program.Lookup("SwipeMenu/Pages/SwipeMenuPage(Clone)").transform)
			{
				MelmeVioPackAsset asset = tile.GetComponent<MelmeVioSwipeMenuItem>().assetData;
				tiles.Add(asset.id + (tile.Find("Lock").gameObject.activeSelf ? " locked" : ""));
			}
			Assert.Equal(new[] { "colour_rocket", "colour_robot", "colour_planet locked" }, tiles);

			// Tiles sit 86 px apart (340, 426, 512): the third is locked, so the scene stays
			// ColouringMenu, while the second opens the game.
			Run("click 512 470", "wait 2");
			Assert.Equal("ColouringMenu", Engine.LoadedScene);
			Run("click 426 470", "wait 2");
			Assert.Equal("ColouringGame", Engine.LoadedScene);
			Assert.Equal("colour_robot", ((MelmeVioPackAsset)SB_BaseScene.SCENE_CONFIG_OBJECT.GetValue("colourID")).id);
		}

		[Fact]
		public void ThePaintedStrokeIsSavedByTheTickAndShownAgainOnReopening()
		{
			OpenRocket();
			Paint();
			Run("tap TickBtn", "wait 2");
			Assert.Equal("ColouringMenu", Engine.LoadedScene);
			// After the tick the menu is set to show page 0, and profile 1's entry for this game
			// has recorded play time.
			Assert.Equal(0, (int)SB_BaseScene.SCENE_CONFIG_OBJECT.GetValue("colourPage"));
			Assert.True(SB_UserProfileManager.instance.GetProfileVO(1).gameData.Find(g => g.id == GameConfig.GAME_ID).totalSecsPlayed > 0);

			// The fill layer and the flattened page must both show the stroke: red left of centre,
			// white at the centre where it was erased, white below the stroke.
			foreach (string file in new[] { "colour_rocket_fill.png", "colour_rocket.png" })
			{
				Texture2D saved = Png(file);
				Near(Red, saved.GetPixel(30, 64));
				Near(Color.white, saved.GetPixel(64, 64));
				Near(Color.white, saved.GetPixel(30, 20));
			}

			// Reopening the first tile must show the saved stroke in the picture's texture.
			Run("click 340 470", "wait 2");
			Near(Red, Program.Lookup(Picture).GetComponent<SpriteRenderer>().sprite.texture.GetPixel(30, 64));
		}

		[Fact]
		public void TheGrownUpsOptionSavesTheDrawingAndTheGameComesBackToIt()
		{
			OpenRocket();
			Paint();
			Run("tap UIControls/ui_pause_btn", "wait 1", "tap SB_GamePausedPopup_Prefab(Clone)/panel/parentsarea_btn", "wait 1",
			    "tap " + Gate + "step1/step1_tick_btn");
			int num1 = int.Parse(Program.Lookup(Gate + "step2/question/num1").GetComponent<Text>().text);
			int num2 = int.Parse(Program.Lookup(Gate + "step2/question/num2").GetComponent<Text>().text);
			// The gate asks num1 times or divided by num2; integer division is used. With 6 and 7
			// shown as a multiply, the answer 42 taps input_4 then input_2.
			int answer = Program.Lookup(Gate + "step2/question/operator/multiply").activeSelf ? num1 * num2 : num1 / num2;
			foreach (char digit in answer.ToString()) Run("tap " + Gate + "step2/input_buttons/input_" + digit);
			Run("tap " + Gate + "step2/tick_btn", "wait 1");

			// Leaving for the shop must already have saved the fill page.
			Assert.Equal("ShopScene_Menu", SB_Globals.nextSceneName);
			Near(Red, Png("colour_rocket_fill.png").GetPixel(30, 64));
			// The game is loaded directly, without the menu: the scene config must still name
			// colour_rocket, and the saved drawing must come back.
			Load("ColouringGame");
			Assert.Equal("colour_rocket", ((MelmeVioPackAsset)SB_BaseScene.SCENE_CONFIG_OBJECT.GetValue("colourID")).id);
			Near(Red, Program.Lookup(Picture).GetComponent<SpriteRenderer>().sprite.texture.GetPixel(30, 64));
		}

		[Fact]
		public void AfterAGateClosedFromThePausePopupThePictureStillPaintsAndSaves()
		{
			OpenRocket();
			// The gate is closed with its close button, then the pause popup is left with
			// continue, before any painting.
			Run("tap UIControls/ui_pause_btn", "wait 1", "tap SB_GamePausedPopup_Prefab(Clone)/panel/parentsarea_btn", "wait 1",
			    "tap " + Gate + "close_btn", "wait 1", "tap SB_GamePausedPopup_Prefab(Clone)/panel/continue_btn", "wait 1");
			Paint();
			Run("tap TickBtn", "wait 2");
			Assert.Equal("ColouringMenu", Engine.LoadedScene);
			Near(Red, Png("colour_rocket_fill.png").GetPixel(30, 64));
		}

		[Fact]
		public void TheFlattenedPictureStaysOpaqueUnderSoftLineEdges()
		{
			Texture2D lines = new Texture2D(128, 128);
			// A new Color array is all (0, 0, 0, 0), so the line art is transparent except row
			// 100, which is half-transparent black.
			lines.SetPixels(new Color[128 * 128]);
			for (int x = 0; x < 128; x++) lines.SetPixel(x, 100, new Color(0, 0, 0, 0.5f));
			File.WriteAllBytes(Path.Combine(Data, "assets", "colourin", "colour_rocket_lines.png"), lines.EncodeToPNG());
			OpenRocket();
			Run("tap TickBtn", "wait 2");
			// Half black over white flattens to grey 0.5, and the alpha must stay at 1 rather than
			// take the line's 0.5.
			Near(new Color(0.5f, 0.5f, 0.5f, 1f), Png("colour_rocket.png").GetPixel(64, 100));
		}

		[Fact]
		public void OnAPictureMovedFromTheCentreTheBrushPaintsUnderThePointerWithItsWholeStampAfterGlitter()
		{
			OpenRocket();
			// At one unit a pixel, moving the area 100 right puts its centre under screen x 612.
			Program.Lookup("Game/Drawing/DrawAreas/DrawingArea1").transform.position = new Vector3(100f, 0f, 0f);
			LoadedDrawingArea area = Program.Lookup(Picture).GetComponent<LoadedDrawingArea>();
			Run("tap Game/Colours/red", "tap Game/Tools/Tool3");
			// Glitter is on for one click only, so the drag after it must paint with the plain
			// brush again.
			area.SetGlitter(true);
			Run("click 612 384");
			area.SetGlitter(false);
			Run("drag 612 354 612 414", "wait 0.5");
			Near(Red, area.GetComponent<SpriteRenderer>().sprite.texture.GetPixel(72, 64));
		}

		[Fact]
		public void TheOlderDrawingAreaMovedAndScaledPaintsUnderThePointerWithASmallBrushAfterGlitter()
		{
			Texture2D picture = new Texture2D(64, 64);
			for (int x = 0; x < 64; x++) for (int y = 0; y < 64; y++) picture.SetPixel(x, y, Color.white);
			GameObject go = new GameObject("DrawingArea");
			// At one pixel per unit with a centre pivot, at (100, 50) and scale 2, the 64-px
			// picture covers world x 36 to 164 and y -14 to 114.
			go.AddComponent<SpriteRenderer>().sprite = Sprite.Create(picture, new Rect(0f, 0f, 64f, 64f), new Vector2(0.5f, 0.5f), 1f);
			go.transform.position = new Vector3(100f, 50f, 0f);
			go.transform.localScale = new Vector3(2f, 2f, 1f);
			DrawingArea area = go.AddComponent<DrawingArea>();
			Engine.Run(0.1f);
			area.SetTexture(Resources.Load<Texture2D>("Games/Colouring/Brushes/brush0_low"));
			area.AddGlitter(new[] { Resources.Load<Texture2D>("Games/Colouring/Brushes/glitter0") });
			area.SetGlitter(true);
			// Screen (552, 374) is world (40, -10): 60 left of and below the centre, or 30 texture
			// pixels at scale 2, so the glitter stamp lands near pixel (2, 2).
			Run("click 552 374");
			area.SetGlitter(false);
			// Screen (612, 434) is world (100, 50), the sprite's centre, which is texture pixel
			// (32, 32).
			Run("click 612 434");
			Near(Color.red, picture.GetPixel(32, 32));
		}
	}
}
