/*
 * Drives the title menu and main menu scenes through the host engine and checks which scene each
 * control leads to. The constructor clears the static scene config and next scene name, because
 * tests read nextSceneName to see where a tap led. RightAnswer reads the parental gate's two
 * numbers and its operator. Answer types a number digit by digit and confirms it, so a test can
 * pass the gate or fail it on purpose by adding one. MainMenuTests does the same for the main menu
 * buttons and the scene history.
 */
using System.Xml;
using System.IO;
using Host;
using UnityEngine;
using UnityEngine.UI;
using ValnoNor;
using ValnoNor.Base;
using ValnoNor.Data;
using ValnoNor.History;
using ValnoNor.Utils;
using Xunit;

namespace Tests
{
	public class TitleMenuTests : HostTest
	{
		const string Gate = "SB_GatingPopup_Prefab(Clone)/panel/";

		public TitleMenuTests()
		{
			SB_BaseScene.SCENE_CONFIG_OBJECT = null;
			SB_Globals.nextSceneName = string.Empty;
		}

		/// <summary>The answer to the question the gate shows.</summary>
		int RightAnswer()
		{
			int num1 = int.Parse(Program.Lookup(Gate + "step2/question/num1").GetComponent<Text>().text);
			int num2 = int.Parse(Program.Lookup(Gate + "step2/question/num2").GetComponent<Text>().text);
			// Multiplies when the multiply node is active, otherwise uses integer division. For
			// example, 20 and 5 with multiply hidden gives 4.
			return Program.Lookup(Gate + "step2/question/operator/multiply").activeSelf ? num1 * num2 : num1 / num2;
		}

		void Answer(int answer)
		{
			foreach (char digit in answer.ToString()) Run("tap " + Gate + "step2/input_buttons/input_" + digit);
			// The short wait after the tick gives the gate time to react before the caller checks
			// it or answers again.
			Run("tap " + Gate + "step2/tick_btn", "wait 0.2");
		}

		[Fact]
		public void FirstRunFromSplashWaitsForTheDefaultPackThenPlaysTheIntroToTheReadyMenu()
		{
			Load("Splash");
			Run("tap .", "tap .", "tap .", "wait 0.2");
			Assert.Equal("TitleMenu", Engine.LoadedScene);
			// Right after the splash, the title menu shows its loader and hides the skip button
			// while the default pack installs.
			Assert.True(Program.Lookup("Loader").activeSelf);
			Assert.False(Program.Lookup("skip_btn").activeSelf);

			// After two seconds the pack is installed, its background file is written under the
			// data folder, and skipping becomes possible.
			Run("wait 2");
			Assert.True(MelmeVioPackManager.instance.DefaultPackInstalled());
			Assert.True(File.Exists(Path.Combine(Data, "assets", "backgrounds", "bg_space.png")));
			Assert.True(Program.Lookup("skip_btn").activeSelf);

			// Twelve more seconds let the intro finish. The skip button goes away, the animations
			// sit idle, and the five buttons are on with their labels in this order.
			Run("wait 12");
			Assert.False(Program.Lookup("skip_btn").activeSelf);
			Assert.Equal("TardisIdle", Program.Lookup("Tardis").GetComponent<Animator>().currentState);
			Assert.Equal("TardisIdle", Program.Lookup("Title").GetComponent<Animator>().currentState);
			string[] labels = { "Read Comics", "Make a Comic", "Fact Files", "Monster Maker", "Shop" };
			Transform buttons = Program.Lookup("Buttons").transform;
			for (int i = 0; i < labels.Length; i++)
			{
				Assert.Equal("On", buttons.GetChild(i).GetComponent<Animator>().currentState);
				Assert.Equal(labels[i], buttons.GetChild(i).Find("Button/Sprite/TextHolder/Text").GetComponent<Text>().text);
			}
		}

		[Fact]
		public void ReadyMenuButtonsLoadTheirScenes()
		{
			string[,] buttons = { { "StoryReader", "StoryReader_PickStoryMenu" }, { "StoryCreator", "StoryCreator_PickStoryMenu" },
			                      { "FactFiles", "FactFiles_Menu" }, { "MonsterMaker", "MonsterMaker_CreationsMenu" } };
			for (int i = 0; i < buttons.GetLength(0); i++)
			{
				Load("TitleMenu");
				Run("tap Buttons/" + buttons[i, 0] + "/Button/Sprite", "wait 1");
				Assert.Equal(buttons[i, 1], SB_Globals.nextSceneName);
				// A target scene the host cannot build shows up as the engine's load-failure log
				// line instead. Either outcome proves the tap asked for the right scene.
				Assert.True(Engine.LoadedScene == buttons[i, 1] || Output.ToString().Contains("Level '" + buttons[i, 1] + "' (-1) couldn't be loaded"));
			}
		}

		[Fact]
		public void ShopGatePassedLoadsTheShopAndMarksTheNewItemsSeen()
		{
			Load("TitleMenu");
			// New shop items are flagged before the gate is passed. Passing it stores version 1 as
			// seen in player prefs.
			Assert.True(Program.Lookup("Buttons/Shop/Button/NewItemIndicator").activeSelf);

			Run("tap Buttons/Shop/Button/Sprite", "wait 0.5", "tap " + Gate + "step1/step1_tick_btn");
			Answer(RightAnswer());
			Run("wait 2");

			Assert.Equal("ShopScene_Menu", SB_Globals.nextSceneName);
			Assert.Equal(1, PlayerPrefs.GetInt("LastSeenNewItemsVersion", 0));
		}

		[Fact]
		public void ParentsGateAsksAgainAfterAWrongAnswerAndARightOneLoadsTheParentsArea()
		{
			Load("TitleMenu");
			Run("tap UIControls/ui_parents_area_btn", "wait 0.5");

			// One more than the right answer is always wrong. The input then resets to "?" and no
			// scene is queued.
			Answer(RightAnswer() + 1);
			Run("wait 1");
			Assert.Equal("?", Program.Lookup(Gate + "step2/input_sum").GetComponent<Text>().text);
			Assert.Equal(string.Empty, SB_Globals.nextSceneName);

			Answer(RightAnswer());
			Run("wait 1");
			Assert.Equal("ParentsArea", SB_Globals.nextSceneName);
		}

		[Fact]
		public void ThreeWrongAnswersCloseTheGateAndTheMenuGoesOn()
		{
			Load("TitleMenu");
			Run("tap Buttons/Shop/Button/Sprite", "wait 0.5", "tap " + Gate + "step1/step1_tick_btn");
			// After three wrong answers the gate popup is destroyed, nothing is marked seen, and
			// the menu buttons still work.
			for (int i = 0; i < 3; i++) Answer(RightAnswer() + 1);
			Run("wait 1");

			Assert.Null(Program.Lookup("SB_GatingPopup_Prefab(Clone)"));
			Assert.Equal(string.Empty, SB_Globals.nextSceneName);
			Assert.Equal(0, PlayerPrefs.GetInt("LastSeenNewItemsVersion", 0));

			Run("tap Buttons/FactFiles/Button/Sprite", "wait 1");
			Assert.Equal("FactFiles_Menu", SB_Globals.nextSceneName);
		}

		[Fact]
		public void ANewerBuildOnTheVersionServerIsPromptedAndOkOpensTheStoreLink()
		{
			File.WriteAllText(Path.Combine(Data, "version.xml"), "<version latest=\"1.1.0\" date=\"2016-06-01\"><message>Version 1.1 is out.</message></version>");
			// Redirects the version_check link to a local file that reports 1.1.0 as the latest
			// version. The shipped value is put back at the end.
			XmlNode server = SB_Globals.CONFIG_XML.GetNode("config/links/link", "id", "version_check");
			string shipped = server.InnerText;
			server.InnerText = "file://" + Path.Combine(Data, "version.xml");
			KeyValueObject config = new KeyValueObject();
			config.SetKeyValue("first", true);
			// The scene config passed into the title menu load carries first set to true.
			SB_BaseScene.SCENE_CONFIG_OBJECT = config;
			Load("TitleMenu");
			// Skipping the intro lets the version prompt appear with the message from the file as
			// its body.
			Run("wait 1", "tap skip_btn", "wait 0.5");

			Assert.Equal("Version 1.1 is out.", Program.Lookup("SB_AlertPopup_Prefab(Clone)/panel/text/body").GetComponent<Text>().text);
			Run("tap SB_AlertPopup_Prefab(Clone)/panel/ok_btn", "wait 1");
			// Pressing OK opens exactly one URL, the store link.
			Assert.Equal(new[] { "https://play.google.com/store/apps/details?id=com.example.comiccreator" }, Engine.OpenedUrls);
			server.InnerText = shipped;
		}
	}

	/// <summary>
	/// Checks that each main menu button queues its game's scene and that back returns to the title
	/// menu.
	/// </summary>
	public class MainMenuTests : HostTest
	{
		[Fact]
		public void MenuButtonsLoadTheirGamesAndBackResetsTheHistoryToTheTitleMenu()
		{
			string[,] buttons = { { "btn_fact_files", "FactFiles_Menu" }, { "btn_story_creator", "StoryCreator_PickStoryMenu" },
			                      { "btn_monster_maker", "MonsterMaker_CreationsMenu" }, { "btn_colouring", "ColouringMenu" },
			                      { "btn_story_reader", "StoryReader_PickStoryMenu" } };
			for (int i = 0; i < buttons.GetLength(0); i++)
			{
				Load("MainMenu");
				Run("tap MenuItems/" + buttons[i, 0], "wait 1");
				Assert.Equal(buttons[i, 1], SB_Globals.nextSceneName);
			}

			// Loading the splash and then the main menu builds up scene history. Going back then
			// leaves the title menu as the only entry.
			Load("Splash");
			Load("MainMenu");
			Assert.Equal("Colouring", Program.Lookup("MenuItems/btn_colouring/label").GetComponent<SB_TextField>().text);
			Run("tap UIControls/ui_back_btn", "wait 1");
			Assert.Equal("TitleMenu", Engine.LoadedScene);
			Assert.Equal(" > TitleMenu", SB_SceneHistory.instance.ToString());
		}
	}
}
