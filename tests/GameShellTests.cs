/*
 * Tests the parts shared by every game: counting a play and its seconds, the pause, quit and help
 * popups, the grown-ups gate, level locking, the end screen's score and stickers, the intro, and
 * the sticker, clock and menu item timer controls. TestGameScene and TestGameFinishedScene fill
 * the fields a game scene sets and are registered in the constructor, so Load can enter them by
 * name. Call and Field use reflection to reach members the tests cannot call directly. Static
 * state is reset in the constructor, because xUnit makes a new instance for each test while
 * statics outlive it.
 */
using System.Collections;
using System.Globalization;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Xml;
using Host;
using UnityEngine;
using UnityEngine.UI;
using ValnoNor;
using ValnoNor.Controls;
using ValnoNor.Data;
using ValnoNor.Games.Common;
using ValnoNor.Games.Common.Engines.Sticker;
using ValnoNor.Games.Common.UI;
using ValnoNor.Games.MainMenu;
using ValnoNor.Popups;
using ValnoNor.Scenes;
using ValnoNor.Sound;
using ValnoNor.User;
using ValnoNor.Utils;
using Xunit;

namespace Tests
{
	/// <summary>
	/// A game scene made as the game scenes make theirs: it only names its game node and its help popup.
	/// </summary>
	public class TestGameScene : SB_GameScene
	{
		/// <summary>
		/// When null, Start falls back to game id 1 from the config; a test sets it to supply its
		/// own game node, and the constructor clears it again.
		/// </summary>
		public static XmlNode GameNode;

		protected override void Start()
		{
			_gameXML = GameNode ?? SB_Globals.CONFIG_XML.GetNode("config/games/game", "id", "1");
			_gameHelpPopupVO = new SB_PopupVO(4, "Games/StoryCreator/PickStory_GameHelp_Prefab");
			base.Start();
		}
	}

	/// <summary>
	/// The end screen as a game makes it: it names the game just played.
	/// </summary>
	public class TestGameFinishedScene : SB_GameFinishedScene
	{
		protected override void Start()
		{
			// Game id 0 is the game the end screen names, and the next game, play again and
			// sticker assertions below follow from it.
			_gameXML = SB_Globals.CONFIG_XML.GetNode("config/games/game", "id", "0");
			base.Start();
		}
	}

	public class GameShellTests : HostTest
	{
		const string Paused = "SB_GamePausedPopup_Prefab(Clone)";
		const string Quit = "SB_GameQuitPopup_Prefab(Clone)";
		const string Gate = "SB_GatingPopup_Prefab(Clone)/panel/";

		public GameShellTests()
		{
			// The quit test asserts that nextSceneName is still empty after cancel, so it has to
			// start out empty.
			TestGameScene.GameNode = null;
			SB_Globals.nextSceneName = string.Empty;
			Engine.RegisterScene("TestGame", new Skeleton(typeof(TestGameScene)));
			Engine.RegisterScene("GameFinished", Skeletons.ForScene("GameFinished", typeof(TestGameFinishedScene)));
			// Profile 1 is made current, so the scenes write to the same profile that SavedGame
			// reads back.
			SB_UserProfileManager.instance.CurrentProfile = SB_UserProfileManager.instance.GetProfileVO(1);
		}

		static object Call(object target, string method, params object[] args)
		{
			// The args must match the method's parameters; if no method has that name, GetMethod
			// returns null and Invoke throws, which fails the test.
			return target.GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).Invoke(target, args);
		}

		static object Field(object target, string field)
		{
			// Searches non-public instance fields and returns the value boxed, so the tests
			// compare it against an int through Assert.Equal on objects.
			return target.GetType().GetField(field, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(target);
		}

		static GameObject At(string path) { return Program.Lookup(path); }

		static string TextAt(string path) { return At(path).GetComponent<Text>().text; }

		/// <summary>The answer to the question the gate shows.</summary>
		int RightAnswer()
		{
			int num1 = int.Parse(TextAt(Gate + "step2/question/num1"));
			int num2 = int.Parse(TextAt(Gate + "step2/question/num2"));
			// The operator shown decides the result: 3 and 4 with multiply give 12, and 12 and 3
			// without it give 4 by integer division.
			return At(Gate + "step2/question/operator/multiply").activeSelf ? num1 * num2 : num1 / num2;
		}

		/// <summary>Types the answer into the gate and ticks it.</summary>
		void Answer(int answer)
		{
			// Taps one input button per decimal digit, in order, so 12 taps input_1 and then
			// input_2.
			foreach (char digit in answer.ToString()) Run("tap " + Gate + "step2/input_buttons/input_" + digit);
			Run("tap " + Gate + "step2/tick_btn", "wait 0.2");
		}

		/// <summary>
		/// Reads profile 1 again from the manager; Find returns null when no saved entry has that
		/// game id.
		/// </summary>
		static GameDataVO SavedGame(int id) { return SB_UserProfileManager.instance.GetProfileVO(1).gameData.Find(g => g.id == id); }

		/// <summary>The fact files menu, the smallest game scene, entered from the title menu as the child does.</summary>
		void OpenFactFiles()
		{
			Load("TitleMenu");
			Run("tap Buttons/FactFiles/Button/Sprite", "wait 2");
			Assert.Equal("FactFiles_Menu", Engine.LoadedScene);
		}

		[Fact]
		public void APlayIsCountedAndItsSecondsSavedWhenTheSceneEnds()
		{
			OpenFactFiles();
			// After these waits the saved total is expected to be 4 whole seconds, and the play is
			// counted once.
			Run("wait 3.5", "tap UIControls/ui_back_btn", "wait 0.5");

			Assert.Equal("TitleMenu", Engine.LoadedScene);
			GameDataVO game = SavedGame(0);
			Assert.True(game.hasBeenPlayed);
			Assert.Equal(1, game.numberOfPlays);
			Assert.Equal(4, game.totalSecsPlayed);
		}

		[Fact]
		public void ThePausePopupOpensOnBackgroundClosesOnContinueTogglesTheSoundAndGoesToTheMenu()
		{
			OpenFactFiles();
			// the app going to the background pauses once, however often it is told
			Engine.ApplicationPause(true);
			// The second pause call must not open a second popup, which Assert.Single checks.
			Engine.ApplicationPause(true);
			Run("wait 1");
			Assert.Single(Engine.SceneRoot.GetComponentsInChildren<SB_GamePausedPopup>());
			Assert.Equal("Paused", TextAt(Paused + "/panel/text/title"));
			Run("tap " + Paused + "/panel/continue_btn", "wait 1");
			// At returns null once the popup has closed.
			Assert.Null(At(Paused));

			// After muting from the popup, both the popup's music button and the scene's sound
			// toggle show the off sprite, so the two read the same mute state.
			Run("tap UIControls/ui_pause_btn", "wait 1", "tap " + Paused + "/panel/music_btn", "wait 0.5");
			Assert.Equal("Music", At(Paused + "/panel/music_btn/label").GetComponent<SB_TextField>().text);
			Assert.True(SB_SoundManager.instance.muted);
			Assert.Equal("ui_button_audio_off", At(Paused + "/panel/music_btn/Sprite").GetComponent<tk2dSprite>().CurrentSprite.name);
			Assert.Equal("ui_button_audio_off", At("UIControls/SB_SoundToggleControls/Sprite").GetComponent<tk2dSprite>().CurrentSprite.name);

			Run("tap " + Paused + "/panel/menu_btn", "wait 2");
			Assert.Equal("TitleMenu", Engine.LoadedScene);
		}

		[Fact]
		public void GrownUpsInThePausePopupGoesThroughTheGateAndOnlyARightAnswerOpensTheShop()
		{
			OpenFactFiles();
			Run("tap UIControls/ui_pause_btn", "wait 1", "tap " + Paused + "/panel/parentsarea_btn", "wait 1",
				"tap " + Gate + "step1/step1_tick_btn");
			// A wrong answer (one more than the right one) leaves the pending scene at the menu
			// that opened the gate.
			Answer(RightAnswer() + 1);
			Run("wait 1");
			Assert.Equal("FactFiles_Menu", SB_Globals.nextSceneName);

			// RightAnswer is read again rather than reused, so it matches whatever question the
			// gate shows at this point.
			Answer(RightAnswer());
			Run("wait 1");
			Assert.Equal("ShopScene_Menu", SB_Globals.nextSceneName);
		}

		[Fact]
		public void TheQuitPopupAsksAndOnlyOkLeavesForTheMenu()
		{
			// GameFinished is loaded directly, with no game played first.
			Load("GameFinished");
			Run("tap UIControls/ui_menu_btn", "wait 1");
			Assert.Equal("Are you sure?", TextAt(Quit + "/panel/text/title"));

			Run("tap " + Quit + "/panel/cancel_btn", "wait 1");
			Assert.Null(At(Quit));
			Assert.Equal("GameFinished", Engine.LoadedScene);
			Assert.Equal(string.Empty, SB_Globals.nextSceneName);

			Run("tap UIControls/ui_menu_btn", "wait 1", "tap " + Quit + "/panel/ok_btn", "wait 1");
			Assert.Equal("TitleMenu", SB_Globals.nextSceneName);
		}

		[Fact]
		public void HowToPlayShowsTheHelpPagesFromConfigAndClosingReturnsToThePausePopup()
		{
			// The pause popup's how-to-play button closes the pause popup and opens the help
			// prefab that TestGameScene names; closing help brings the pause popup back.
			Load("TestGame");
			Run("tap UIControls/ui_pause_btn", "wait 1", "tap " + Paused + "/panel/howtoplay_btn", "wait 1");
			const string help = "PickStory_GameHelp_Prefab(Clone)/panel/";
			Assert.Null(At(Paused));
			Assert.Equal("Your comics", TextAt(help + "Page1/Title"));
			Assert.Equal("Tap the bin to delete a comic.", TextAt(help + "Page1/Text3"));
			Assert.False(At(help + "prev_btn").activeSelf);

			Run("tap " + help + "next_btn", "wait 0.3");
			Assert.False(At(help + "Page1").activeSelf);
			Assert.True(At(help + "Page2").activeSelf);
			Assert.Equal("Swipe", TextAt(help + "Page2/Title"));
			Assert.False(At(help + "next_btn").activeSelf);

			Run("tap " + help + "prev_btn", "wait 0.3");
			Assert.True(At(help + "Page1").activeSelf);

			Run("tap " + help + "close_btn", "wait 1");
			Assert.Null(At("PickStory_GameHelp_Prefab(Clone)"));
			Assert.NotNull(At(Paused));
		}

		[Fact]
		public void LevelsAboveTheSkillLevelAreLockedAndFinishingALevelUnlocksTheNext()
		{
			XmlDocument doc = new XmlDocument();
			// A game node with levels locked and two sticker ids replaces the config entry for
			// game 1.
			doc.LoadXml("<game id=\"1\" name=\"Story Creator\" levelslocked=\"true\" stickers=\"3,4\" />");
			TestGameScene.GameNode = doc.DocumentElement;
			// The difficulty select prefab is built with three level buttons so that
			// ShowDifficultySelect has something to load.
			Engine.RegisterPrefab("Test/DifficultySelect_Prefab", new Skeleton(typeof(DifficultySelect))
				.Add("level1_btn", typeof(SB_Button)).Add("level2_btn", typeof(SB_Button)).Add("level3_btn", typeof(SB_Button)));
			const string select = "DifficultySelect_Prefab(Clone)/";

			Load("TestGame");
			// ShowDifficultySelect is called through reflection with the prefab path and the
			// string "Intro".
			Call(Scene<TestGameScene>(), "ShowDifficultySelect", "Test/DifficultySelect_Prefab", "Intro");
			Run("wait 0.5", "tap " + select + "level2_btn", "wait 0.1");
			// With no saved progress, tapping level 2 plays its Locked state, and the skill level
			// stays 0.
			Assert.Equal("Locked", At(select + "level2_btn").GetComponent<Animator>().currentState);
			Assert.Equal(0, Field(Scene<TestGameScene>(), "_skillLevel"));

			// GameOver saves skill level 1 with unlockRequired set; after TestGame is reloaded,
			// level 2 plays Unlock and can be chosen, while level 3 stays locked.
			Call(Scene<TestGameScene>(), "GameOver");
			Run("scene TestGame", "wait 0.5");
			Assert.Equal(1, SavedGame(1).skillLevel);
			Assert.True(SavedGame(1).unlockRequired);

			Call(Scene<TestGameScene>(), "ShowDifficultySelect", "Test/DifficultySelect_Prefab", "Intro");
			Run("wait 0.5", "tap " + select + "level2_btn", "wait 0.1");
			Assert.Equal("Unlock", At(select + "level2_btn").GetComponent<Animator>().currentState);
			Assert.Equal("Locked", At(select + "level3_btn").GetComponent<Animator>().currentState);
			Assert.Equal(1, Field(Scene<TestGameScene>(), "_skillLevel"));
		}

		[Fact]
		public void GameFinishedCountsTheScoreAwardsTheNextStickerAndLeadsOn()
		{
			Load("TestGame");
			KeyValueObject config = new KeyValueObject();
			// The score reaches the end screen through the config object passed to LoadScene.
			config.SetKeyValue("score", 50);
			Scene<TestGameScene>().LoadScene("GameFinished", config);
			Run("wait 1.2");
			int counted = (int)Field(Scene<TestGameFinishedScene>(), "_scoreInt");
			// Partway through, the shown score lies strictly between 0 and 50, so it counts up
			// rather than jumping, and two seconds later it has reached 50.
			Assert.InRange(counted, 1, 49);
			Run("wait 2");
			Assert.Equal(50, Field(Scene<TestGameFinishedScene>(), "_scoreInt"));

			// a profile with no stickers wins the game's first one
			Assert.Equal("1", SB_UserProfileManager.instance.GetProfileVO(1).collectedStickers);
			Assert.True(At("Panel/StickerHolder").activeSelf);
			Assert.Equal("Magnifying glass", At("Panel/StickerHolder/sticker").GetComponent<tk2dSprite>().CurrentSprite.name);

			Run("tap Panel/nextgame_btn", "wait 1.5");
			Assert.Equal("StoryCreator_PickStoryMenu", SB_Globals.nextSceneName);

			// a later session (the profile read again) wins the next one and keeps the first
			SB_UserProfileManager.instance.CurrentProfile = SB_UserProfileManager.instance.GetProfileVO(1);
			Load("GameFinished");
			Assert.Equal("1,2", SB_UserProfileManager.instance.GetProfileVO(1).collectedStickers);
			Run("tap Panel/menu_btn", "wait 1.5");
			Assert.Equal("TitleMenu", SB_Globals.nextSceneName);

			// play again goes back to the game just played
			Load("TestGame");
			// LoadScene without a config; the end screen must still work when no score is given.
			Scene<TestGameScene>().LoadScene("GameFinished");
			Run("wait 1", "tap Panel/playagain_btn", "wait 1.5");
			Assert.Equal("TestGame", SB_Globals.nextSceneName);
		}

		[Fact]
		public void OnADeviceThatWritesADecimalCommaTheEndScreenStillAwardsItsSticker()
		{
			// nb-NO writes decimals with a comma, and Dispose puts the earlier culture back.
			CultureInfo.CurrentCulture = new CultureInfo("nb-NO");
			Load("TestGame");
			Scene<TestGameScene>().LoadScene("GameFinished");
			Run("wait 1");
			Assert.Equal("1", SB_UserProfileManager.instance.GetProfileVO(1).collectedStickers);
		}

		[Fact]
		public void TheIntroLoadsTheTitleMenuOnceWhetherSkippedOrComplete()
		{
			Load("Intro");
			// Both the skip tap and the completion event happen, yet the log must show exactly one
			// EmptyLoader load.
			Run("tap skip_button", "wait 0.1", "event . OnIntroComplete", "wait 1.5");
			Assert.Equal("TitleMenu", SB_Globals.nextSceneName);
			Assert.Single(Regex.Matches(Output.ToString(), "Loaded scene EmptyLoader"));
		}

		[Fact]
		public void AStickerFollowsThePointerScalesWithHeightFallsToTheFloorOrIsRemovedBelowIt()
		{
			// The sticker is made bare in the scene; the two handlers count each placement and
			// destroy the sticker when it is removed.
			SB_Sticker sticker = new GameObject("sticker").AddComponent<SB_Sticker>();
			int placed = 0;
			sticker.OnStickerPlaced += s => placed++;
			sticker.OnStickerRemoved += s => Object.Destroy(s.gameObject);
			Run("wait 0.1", "drag 512 384 612 300", "wait 0.1");
			// Screen point 512,384 maps to world 0,0: dragging to 612,300 gives x = 612 - 512 =
			// 100 and y = 300 - 384 = -84.
			Assert.Equal(100f, sticker.transform.position.x, 1);
			Assert.Equal(-84f, sticker.transform.position.y, 1);
			Assert.Equal(0.8f, sticker.GetSprite().scale.x, 2);
			Assert.Equal(1, placed);

			// dropped above the floor line (0.6 of the screen height) it falls to it
			Run("drag 612 300 412 700", "wait 3");
			Assert.Equal(-100f, sticker.transform.position.x, 1);
			// Adding 384 turns world y back into screen y; the floor at 0.6 of 768 is 460.8, and
			// the sticker must settle just under it.
			Assert.InRange(sticker.transform.position.y + 384f, 450f, 460.8f);
			Assert.Equal(2, placed);

			// dropped below the lower line (0.25) it is removed
			Run("drag 412 455 412 100", "wait 0.1");
			// Unity's == reports a destroyed object as null, which is why this is not Assert.Null.
			Assert.True(sticker == null);
		}

		[Fact]
		public void TheCircularClockSweepsOverItsDurationAndEndsAtZero()
		{
			CircularClock clock = new GameObject("clock").AddComponent<CircularClock>();
			Run("wait 0.1");
			// Over 3 seconds the hand sweeps 360 degrees, so after 1 second it stands at 360 - 120
			// = 240, with the right half still showing.
			clock.StartTimer(3);
			Run("wait 1");
			Assert.Equal(240f, clock.transform.Find("hand").eulerAngles.z, 1f);
			Assert.True(clock.transform.Find("half_right").gameObject.activeSelf);

			Run("wait 1");
			Assert.False(clock.transform.Find("half_right").gameObject.activeSelf);
			Assert.True(clock.transform.Find("half_left").gameObject.activeSelf);

			Run("wait 1.1");
			Assert.False(clock.transform.Find("half_left").gameObject.activeSelf);
			Assert.Equal(0f, clock.transform.Find("hand").eulerAngles.z, 1f);
		}

		[Fact]
		public void TheMenuItemTimerWigglesEachGroupInTurnFirstQuicklyThenSlowly()
		{
			MenuItemTimer timer = new GameObject("menu").AddComponent<MenuItemTimer>();
			Animator first = new GameObject("first").AddComponent<Animator>();
			Animator second = new GameObject("second").AddComponent<Animator>();
			timer.AddItemGroup(new ArrayList { first.gameObject });
			timer.AddItemGroup(new ArrayList { second.gameObject });
			Run("wait 0.1");
			// With intervals 1 and 2, group one wiggles at 1 s, group two at 2 s and group one at
			// 3 s; after that, turns come every 2 s, so group two idles at 4 s and wiggles at 5 s.
			timer.StartTimerWith(1, 2);

			Run("wait 1.1");
			Assert.Equal("Wiggle", first.currentState);
			Run("wait 1");
			Assert.Equal("Idle", first.currentState);
			Assert.Equal("Wiggle", second.currentState);
			Run("wait 1");
			Assert.Equal("Wiggle", first.currentState);
			Assert.Equal("Idle", second.currentState);

			// after the first round the groups take turns at the second interval
			Run("wait 1");
			Assert.Equal("Idle", second.currentState);
			Run("wait 1");
			Assert.Equal("Wiggle", second.currentState);
		}
	}
}
