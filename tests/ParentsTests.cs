/*
 * Drives the parents area, more-info, redeem-code and help scenes through the host harness and
 * checks what they show, which pages they load and what they log. Each test loads a scene and
 * feeds scripted input to Run as strings such as "tap" and "wait". It then reads scene objects
 * back by path and compares them with values taken from the XML config, so only log lines are
 * written out in full. The three static helpers wrap those config and object lookups.
 * AssertHelpRow checks a help row against its entry in SB_HelpScene.HELP_PREFABS.
 */
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using Host;
using UnityEngine;
using ValnoNor.Controls;
using ValnoNor.Games.Common;
using ValnoNor.History;
using ValnoNor.Scenes;
using ValnoNor.User;
using ValnoNor.Utils;
using Xunit;

namespace Tests
{
	public class ParentsTests : HostTest
	{
		/// <summary>
		/// Expected copy is read from the config through SB_Utils with the same path and id the
		/// scene uses, so the tests follow config edits instead of fixed strings.
		/// </summary>
		static string Config(string path, string id) { return SB_Utils.GetNodeValueFromConfigXML(path, id); }

		static string Text(string path) { return Program.Lookup(path).GetComponent<SB_TextField>().text; }

		/// <summary>
		/// activeSelf is the object's own flag, so an object switched on under an inactive parent
		/// still counts as shown.
		/// </summary>
		static bool Shown(string path) { return Program.Lookup(path).activeSelf; }

		[Fact]
		public void ParentsAreaOfflineShowsMoreInfoOnlyAndItsLinksLeadOn()
		{
			Load("ParentsArea");
			Assert.Equal(Config("config/copy/parents/text", "title"), Text("text/title"));
			Assert.Equal(Config("config/buttons/button", "moreinfo"), Program.Lookup("more_info_btn").GetComponent<SB_Button>().label);
			Assert.True(Shown("more_info_btn"));
			// The four flags are OR-ed, so any one of these buttons being active fails the test.
			Assert.False(Shown("more_games_btn") || Shown("rate_app_btn") || Shown("redeem_code_btn") || Shown("help_btn"));
			// Without Engine.Online set, the promo page is expected from the bundled android_asset
			// folder rather than the web server.
			Assert.Contains("[UniWebView] Load file:///android_asset/offline/promo.html succeeded", Output.ToString());
		}

		[Fact]
		public void ParentsAreaOnlineShowsMoreGamesAndRateAppAndLoadsThePagesFromTheWebServer()
		{
			// Set before Load so the scene starts in the online state and shows the web-backed
			// buttons.
			Engine.Online = true;
			Load("ParentsArea");
			Assert.True(Shown("more_games_btn") && Shown("more_info_btn") && Shown("rate_app_btn"));
			Assert.Contains("[UniWebView] Load WebServer/promo.html?pl=1&loc=en succeeded", Output.ToString());

			Run("tap rate_app_btn", "wait 0.2");
			// OpenedUrls must hold exactly one entry, the Android rate link from the config, so a
			// second open or a different link fails.
			Assert.Equal(new[] { Config("config/links/link", "parents_rate_app_android") }, Engine.OpenedUrls);

			Run("tap more_games_btn", "wait 1");
			// The generic web view scene is reused for every page, so its tracking name is what
			// tells which page opened.
			Assert.Equal("Webview_MoreGames", Scene<SB_WebViewGenericScene>().GetSceneTrackingName());
			Assert.Contains("[UniWebView] Load WebServer/more_games.html?pl=1&loc=en succeeded", Output.ToString());
			Assert.Contains("[FlurryAndroid] logEvent ParentsArea_moregames_pressed", Output.ToString());
		}

		[Fact]
		public void MoreInfoPagesLoadTheirOfflineFileAndCloseBackThroughTheHistory()
		{
			Load("ParentsArea");
			Run("tap more_info_btn", "wait 1.5");
			// Each row holds a button path, the expected tracking name and an id fragment; row 0
			// builds the config id "moreinfo_terms_offline".
			string[,] pages = { { "terms_btn", "Webview_Terms", "terms" }, { "privacy_btn", "Webview_Privacy", "privacy" },
			                    { "contact_btn", "Webview_ContactUs", "contact_us" }, { "disclaimer_btn", "Webview_Disclaimer", "disclaimer" } };
			for (int i = 0; i < pages.GetLength(0); i++)
			{
				Run("tap " + pages[i, 0], "wait 1");
				Assert.Equal(pages[i, 1], Scene<SB_WebViewGenericScene>().GetSceneTrackingName());
				string url = "file:///android_asset/" + Config("config/links/link", "moreinfo_" + pages[i, 2] + "_offline") + "?pl=1&loc=en";
				Assert.Contains("[UniWebView] Load " + url + " succeeded", Output.ToString());

				// the page's close link, or the device's back button
				Run(i % 2 == 0 ? "event WebViewHolder ReceivedMessage uniwebview://close" : "event WebViewHolder WebViewDone back", "wait 1");
				Assert.Equal("MoreInfo", Engine.LoadedScene);
				// After every close the trail must still end at MoreInfo, so web pages do not pile
				// up in the history.
				Assert.Equal(" > ParentsArea > MoreInfo", SB_SceneHistory.instance.ToString());
			}
		}

		[Fact]
		public void AWebPageOpensAfterTheDeviceChangesItsCultureAndKeepsTheCacheTillTheStoredExpiry()
		{
			CultureInfo.CurrentCulture = new CultureInfo("en-US");
			Load("ParentsArea");
			Run("tap more_info_btn", "wait 1.5");
			CultureInfo.CurrentCulture = new CultureInfo("nb-NO");
			Run("tap terms_btn", "wait 1");
			// The query still carries loc=en after the culture has switched to nb-NO, because the
			// expected URL is built with it.
			string url = "file:///android_asset/" + Config("config/links/link", "moreinfo_terms_offline") + "?pl=1&loc=en";
			Assert.Contains("[UniWebView] Load " + url + " succeeded", Output.ToString());
			// Splitting on the message and subtracting one counts its occurrences; exactly one
			// means the cache was cleared once, and the culture change did not make the stored
			// expiry unreadable.
			Assert.Equal(1, Output.ToString().Split("CacheClearCheck() Expired!").Length - 1);
		}

		[Fact]
		public void RedeemCodeShowsTheTypedEntryRefusesWrongAndEmptyCodesAndUnlocksNoPack()
		{
			// A current profile is set before RedeemCode loads so the unlock checks below have a
			// profile to read.
			SB_UserProfileManager.instance.CurrentProfile = SB_UserProfileManager.instance.GetProfileVO(1);
			Load("RedeemCode");
			string incorrect = Config("config/copy/redeem/text", "incorrect_code");

			// An ok tap with nothing typed is already refused with the incorrect-code message.
			Run("tap ok_btn", "wait 0.2");
			Assert.Equal(incorrect, Text("input_code/status_msg"));

			Run("tap Keyboard/key_A", "tap Keyboard/key_B", "tap Keyboard/key_1", "wait 0.2");
			Assert.Equal("AB1", Text("input_code/text_input"));
			Assert.True(Shown("input_code/text_input") && !Shown("input_code/status_msg"));

			Run("tap ok_btn", "wait 0.2");
			Assert.Equal(incorrect, Text("input_code/status_msg"));
			// Joining both strings checks in one assert that the field and the keyboard's own
			// buffer were both emptied after the refused code.
			Assert.Equal("", Text("input_code/text_input") + Program.Lookup("Keyboard").GetComponent<SB_Keyboard>().GetString());
			Assert.False(SB_UserProfileManager.instance.PackIsUnlocked(1));
			Assert.Equal("", SB_UserProfileManager.instance.GetProfileVO(1).unlockedPacks);
		}

		[Fact]
		public void TheKeyboardStopsAtItsMaxLengthReportsEveryKeyAndDeletesTheLastCharacter()
		{
			Load("RedeemCode");
			SB_Keyboard keyboard = Program.Lookup("Keyboard").GetComponent<SB_Keyboard>();
			// With maxLength 2, "A" and the space fit and B is dropped, yet OnKeyPressed still
			// receives B and DONE.
			keyboard.config = new SB_KeyboardStyleConfig() { maxLength = 2 };
			List<int> pressed = new List<int>();
			keyboard.OnKeyPressed = pressed.Add;

			Run("tap Keyboard/key_A", "tap Keyboard/key_space", "tap Keyboard/key_B", "tap Keyboard/key_done", "wait 0.2");
			Assert.Equal("A ", Text("input_code/text_input"));
			Assert.Equal(new int[] { 'A', ' ', 'B', SB_Keyboard_Keys.DONE }, pressed);

			Run("tap Keyboard/key_delete", "wait 0.2");
			Assert.Equal("A", Text("input_code/text_input"));
		}

		[Fact]
		public void HelpStepsThroughTheSixRowsBothWaysAndWraps()
		{
			Load("Help");
			AssertHelpRow(0);
			Run("tap prev_btn", "wait 0.2");
			// Going back from row 0 wraps to the last row, 5.
			AssertHelpRow(5);
			// Six taps on next go 5→0, then 0→1 through 4→5, so the forward wrap is checked too.
			for (int row = 0; row < 6; row++)
			{
				Run("tap next_btn", "wait 0.2");
				AssertHelpRow(row);
			}
		}

		void AssertHelpRow(int row)
		{
			// Column 0 of HELP_PREFABS supplies the title key suffix, for example "title_" plus
			// that value.
			Assert.Equal(Config("config/copy/help/text", "title_" + SB_HelpScene.HELP_PREFABS[row, 0]), Text("text/title"));
			Transform holder = Program.Lookup("help_holder").transform;
			// Only one child is allowed, so each step must remove the previous help instance
			// before adding the next.
			Assert.Equal(1, holder.childCount);
			Transform help = holder.GetChild(0);
			// Column 1 is a prefab path; Unity names an instance by the prefab's file name plus
			// "(Clone)".
			Assert.Equal(Path.GetFileName(SB_HelpScene.HELP_PREFABS[row, 1]) + "(Clone)", help.name);
			// Inside the help scene the popup's translucent backdrop and close button stay hidden,
			// and skipIntro must be set.
			Assert.False(help.Find("bg_trans_60pc").gameObject.activeSelf || help.Find("panel/close_btn").gameObject.activeSelf);
			Assert.True(help.GetComponent<Help>().skipIntro);
		}
	}
}
