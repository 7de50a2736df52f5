/*
 * Exercises profile selection, naming, the avatar picture and deletion through the gate popup,
 * saving profiles with SB_UserProfileManager before scenes load. Slots are only filled after a
 * "SetupUserProfile n" event, so each test sends that event for every slot it reads. PassTheGate
 * reads the gate's sum from its labels and types the answer, which lets the delete test reach the
 * confirm popup. Assertions check both the on-screen slots and the profile data or files left in
 * storage.
 */
using System.IO;
using Host;
using UnityEngine;
using UnityEngine.UI;
using ValnoNor;
using ValnoNor.Cam;
using ValnoNor.User;
using ValnoNor.Utils;
using Xunit;

namespace Tests
{
	public class ProfileTests : HostTest
	{
		/// <summary>
		/// Fetches the stored profile for id, sets its name and avatar and saves it before any
		/// scene loads, so the scene reads it from storage as on a real start.
		/// </summary>
		static SB_ProfileVO SaveProfile(int id, string name, string avatarId)
		{
			SB_ProfileVO profile = SB_UserProfileManager.instance.GetProfileVO(id);
			profile.name = name;
			profile.avatarId = avatarId;
			SB_UserProfileManager.instance.SaveProfileData(profile);
			return profile;
		}

		static GameObject At(string path) { return Program.Lookup(path); }

		static string Text(string path) { return At(path).GetComponent<SB_TextField>().text; }

		/// <summary>
		/// The avatar id doubles as the sprite name, so a slot's picture is checked by comparing
		/// names such as "profile_4".
		/// </summary>
		static string Sprite(string path) { return At(path).GetComponent<tk2dSprite>().CurrentSprite.name; }

		[Fact]
		public void TheSlotsShowTheSavedProfilesAndANamedOneLeadsToTheTitleMenu()
		{
			SaveProfile(2, "Ada", "profile_4");
			Load("ProfileSelection");
			// Until its SetupUserProfile event arrives, the slot stays inactive.
			Assert.False(At("btn_profile1").activeSelf);

			Run("event . SetupUserProfile 1", "event . SetupUserProfile 2", "wait 0.5");
			// An unsaved slot shows an empty name and the blank picture, and it offers no delete
			// button.
			Assert.Equal("", Text("btn_profile1/name"));
			Assert.Equal("profile_blank", Sprite("btn_profile1/pic"));
			Assert.False(At("btn_profile1/btn_profile1_delete").activeSelf);
			Assert.Equal("Ada", Text("btn_profile2/name"));
			Assert.Equal("profile_4", Sprite("btn_profile2/pic"));
			// Slot 3 got no event, so it stays hidden.
			Assert.False(At("btn_profile3").activeSelf);

			Run("tap btn_profile2");
			// The profile becomes current at tap time, before the wait lets the scene move on to
			// TitleMenu.
			Assert.Equal("Ada", SB_UserProfileManager.instance.CurrentProfile.name);
			Run("wait 1.5");
			Assert.Equal("TitleMenu", Engine.LoadedScene);
		}

		[Fact]
		public void AnEmptySlotIsNamedGivenAnAvatarAndShownBackAtTheProfiles()
		{
			Load("ProfileSelection");
			Run("event . SetupUserProfile 1", "tap btn_profile1", "wait 1.5");
			Assert.Equal("ProfileNaming", Engine.LoadedScene);

			Run("tap Keyboard/key_A", "tap Keyboard/key_D", "tap Keyboard/key_done", "wait 1.5");
			Assert.Equal("ProfilePicture", Engine.LoadedScene);
			// Tapping the empty slot made profile 1 current, so done writes the typed "AD" into
			// profile 1 before the picture scene opens.
			Assert.Equal("AD", SB_UserProfileManager.instance.GetProfileVO(1).name);

			// the third avatar of the carousel, once it has slid in
			Run("wait 2");
			// The carousel needs the 2 s wait to slide in; the third avatar's world position is
			// then projected to screen pixels so the click lands on it.
			Vector3 avatar = Camera.main.WorldToScreenPoint(At("Carousel/Content").transform.GetChild(2).position);
			Run("click " + (int)avatar.x + " " + (int)avatar.y, "tap ok_btn", "event . EndingComplete", "wait 1.5");
			Assert.Equal("ProfileSelection", Engine.LoadedScene);
			// Picking the third avatar stores the id "profile_3" on the profile.
			Assert.Equal("profile_3", SB_UserProfileManager.instance.GetProfileVO(1).avatarId);

			Run("event . SetupUserProfile 1", "wait 0.5");
			Assert.Equal("AD", Text("btn_profile1/name"));
			Assert.Equal("profile_3", Sprite("btn_profile1/pic"));
		}

		/// <summary>Passes the gate: its warning (first time only), then the right answer to its sum.</summary>
		void PassTheGate()
		{
			const string gate = "SB_GatingPopup_Prefab(Clone)/panel/";
			// Checking activeSelf lets a second call in the same test skip a step that no longer
			// shows.
			if (At(gate + "step1").activeSelf) Run("tap " + gate + "step1/step1_tick_btn");
			int num1 = int.Parse(At(gate + "step2/question/num1").GetComponent<Text>().text);
			int num2 = int.Parse(At(gate + "step2/question/num2").GetComponent<Text>().text);
			// With the multiply sign shown, 7 and 8 give 56 and the taps are input_5 then input_6;
			// otherwise integer division is used, so 12 and 3 give 4.
			int answer = At(gate + "step2/question/operator/multiply").activeSelf ? num1 * num2 : num1 / num2;
			foreach (char digit in answer.ToString()) Run("tap " + gate + "step2/input_buttons/input_" + digit);
			Run("tap " + gate + "step2/tick_btn", "wait 1");
		}

		[Fact]
		public void DeletingAProfileAsksTheGateThenConfirmsWithItsPictureAndName()
		{
			const string confirm = "SB_ConfirmProfileDeletePopup_Prefab(Clone)/panel/";
			SaveProfile(1, "Ada", "profile_2");
			Load("ProfileSelection");
			Run("event . SetupUserProfile 1", "tap btn_profile1/btn_profile1_delete", "wait 0.5");
			PassTheGate();
			Assert.Equal("Ada", Text(confirm + "profile/name"));
			Assert.Equal("profile_2", Sprite(confirm + "profile/pic"));

			Run("tap " + confirm + "cancel_btn", "wait 1");
			// Cancel leaves no profile current and the saved name untouched.
			Assert.Null(SB_UserProfileManager.instance.CurrentProfile);
			Assert.Equal("Ada", SB_UserProfileManager.instance.GetProfileVO(1).name);

			Run("tap btn_profile1/btn_profile1_delete", "wait 0.5");
			PassTheGate();
			Run("tap " + confirm + "ok_btn", "wait 1");
			// Confirming removes the slot's profile.xml, and the slot then returns to the blank
			// look.
			Assert.False(File.Exists(Path.Combine(SB_UserProfileManager.instance.GetProfileFolder(1), "profile.xml")));
			Assert.Equal("", Text("btn_profile1/name"));
			Assert.False(At("btn_profile1/btn_profile1_delete").activeSelf);
		}

		[Fact]
		public void AnAvatarPressedAndReleasedAboveTheStripLeavesTheStripUnpressed()
		{
			Load("ProfilePicture");
			Run("wait 2");
			Transform content = At("Carousel/Content").transform;
			Vector3 third = Camera.main.WorldToScreenPoint(content.GetChild(2).position), sixth = Camera.main.WorldToScreenPoint(content.GetChild(5).position);
			// The sixth avatar's scale is read before the drags, so any pressed effect left on it
			// would show up as a change.
			float scale = content.GetChild(5).localScale.x;

			// a press on the third avatar let go above the strip, then a slide from above onto the sixth
			Run("drag " + (int)third.x + " " + (int)third.y + " " + (int)third.x + " 400", "drag " + (int)sixth.x + " 400 " + (int)sixth.x + " " + (int)sixth.y);
			// The press on the third avatar is let go at y 400, and the second drag starts there;
			// an unchanged scale shows the sixth was never marked pressed.
			Assert.Equal(scale, content.GetChild(5).localScale.x);
		}

		[Fact]
		public void ABlankNameIsNotTaken()
		{
			SB_UserProfileManager.instance.CurrentProfile = SB_UserProfileManager.instance.GetProfileVO(2);
			Load("ProfileNaming");
			Run("tap Keyboard/key_space", "tap Keyboard/key_done", "wait 1.5");
			Assert.Equal("ProfileNaming", Engine.LoadedScene);
			// A name made only of a space is refused: the scene stays and no folder is created for
			// profile 2.
			Assert.False(Directory.Exists(SB_UserProfileManager.instance.GetProfileFolder(2)));
		}

		[Fact]
		public void ProfilePictureWithoutACameraKeepsTheCameraButtonHidden()
		{
			Load("ProfilePicture");
			Run("wait 2");
			// With no camera found, only the camera button is hidden and ok still shows.
			Assert.False(At("CameraButton").activeSelf);
			Assert.True(At("ok_btn").activeSelf);
		}

		[Fact]
		public void ASlotWithAPhotoShowsThePhotoInsteadOfTheSprite()
		{
			SaveProfile(3, "Bo", "custom");
			// The photo file is keyed "custom3", the avatar id with the slot number; its 4×6 size
			// lets the height assert recognise it.
			File.WriteAllBytes(SB_CameraImage.GetImagePath("custom3"), new Texture2D(4, 6).EncodeToPNG());
			Load("ProfileSelection");
			Run("event . SetupUserProfile 3", "wait 0.5");

			Assert.False(At("btn_profile3/pic").activeSelf);
			Assert.True(At("btn_profile3/picture_border").activeSelf);
			Texture photo = At("btn_profile3/custom_pic").GetComponent<MeshRenderer>().material.mainTexture;
			Assert.Equal(6, photo.height);
		}

		[Fact]
		public void BackFromTheProfilesGoesToTheTitleMenu()
		{
			Load("ProfileSelection");
			Run("tap UIControls/ui_back_btn", "wait 0.2");
			// Only the requested next scene is checked, so the short wait need not cover the whole
			// load.
			Assert.Equal("TitleMenu", SB_Globals.nextSceneName);
		}
	}
}
