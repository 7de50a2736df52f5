/*
 * Runs the profile selection screen, which has three fixed profile slots. Start resets scene
 * history to TitleMenu and hides every slot; SetupUserProfile fills a slot from the profile stored
 * under that id. Picking a slot makes it the current profile and loads ProfileNaming if the
 * profile has no name, otherwise TitleMenu. Deleting opens popup 1; a gatingSuccess from it opens
 * popup 2, and "optionOk" deletes the current profile and redraws its slot from what
 * DeleteProfileData returns.
 */
using ValnoNor.Base;
using ValnoNor.History;
using ValnoNor.Popups;
using ValnoNor.Controls;
using ValnoNor.Sound;
using ValnoNor.UI;
using ValnoNor.User;
using ValnoNor.Utils;
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

namespace ValnoNor.Scenes
{
	public class SB_ProfileSelectionScene : SB_BaseScene
	{
		private SB_TextField _titleText;
		private GameObject _profile1;
		private GameObject _profile2;
		private GameObject _profile3;
		private float _idleCounter;
		private float _idleMax = 10f;
		private int _idleNum = 1;
		/// <summary>
		/// Whether the custom_pic objects are shown; btn_toggle flips it for all three slots.
		/// </summary>
		private bool _customPicsActive = true;

		private void resetIdle()
		{
			_idleCounter = _idleMax;
		}

		/// <summary>
		/// Cycles _idleNum through 1, 2, 1, ... and restarts the countdown.
		/// </summary>
		public void PlayIdle()
		{
			_idleNum++;
			if (_idleNum > 2)
			{
				_idleNum = 1;
			}
			resetIdle();
		}

		protected override void Start()
		{
			// History is reset to just "TitleMenu", so going back from here leads to the title scene.
			SB_SceneHistory.instance.Reset();
			SB_SceneHistory.instance.AddScene("TitleMenu");
			base.Start();
			_uiControls.ShowButtons(new List<string>(new string[] { "ui_back_btn", "SB_SoundToggleControls", "ui_parents_area_btn" }));
			_debugEnabled = false;
			_profile1 = transform.Find("btn_profile1").gameObject;
			_profile2 = transform.Find("btn_profile2").gameObject;
			_profile3 = transform.Find("btn_profile3").gameObject;
			// Every slot starts hidden and appears only when SetupProfile runs for it.
			HideProfile(1);
			HideProfile(2);
			HideProfile(3);
		}

		protected override void Init()
		{
			_titleText = GameObject.Find("text/title").GetComponent<SB_TextField>();
			_titleText.text = SB_Utils.GetNodeValueFromConfigXML("config/copy/profile_selection/text", "title");
		}

		/// <summary>
		/// Counts down only during the base's ready update. _idleCounter starts at 0, so PlayIdle
		/// fires on the first ready frame.
		/// </summary>
		protected override void UpdateReady()
		{
			_idleCounter -= Time.deltaTime;
			if (_idleCounter <= 0f)
			{
				PlayIdle();
			}
			base.UpdateReady();
		}

		protected override void OnBtnHandler(SB_Button btn, string eventType)
		{
			base.OnBtnHandler(btn, eventType);
			// Any button event, not just a release, restarts the idle countdown.
			resetIdle();
			if (eventType != "MouseUp")
			{
				return;
			}
			switch (btn.name)
			{
			case "ui_parents_area_btn":
				ShowPopup((int)PopupTypes.GATING);
				break;
			case "btn_profile1":
				ProfileSelected(1);
				break;
			case "btn_profile2":
				ProfileSelected(2);
				break;
			case "btn_profile3":
				ProfileSelected(3);
				break;
			case "btn_profile1_delete":
				ProfileDeleteSelected(1);
				break;
			case "btn_profile2_delete":
				ProfileDeleteSelected(2);
				break;
			case "btn_profile3_delete":
				ProfileDeleteSelected(3);
				break;
			case "btn_toggle":
				// Shows or hides custom_pic on every slot, whatever avatar each slot uses.
				_customPicsActive = !_customPicsActive;
				_profile1.transform.Find("custom_pic").gameObject.SetActive(_customPicsActive);
				_profile2.transform.Find("custom_pic").gameObject.SetActive(_customPicsActive);
				_profile3.transform.Find("custom_pic").gameObject.SetActive(_customPicsActive);
				break;
			}
		}

		/// <summary>
		/// profileId is the slot number, 1 to 3. An empty name means the profile has not been named
		/// yet, so it goes to ProfileNaming; otherwise it goes to TitleMenu.
		/// </summary>
		protected void ProfileSelected(int profileId)
		{
			SB_SoundManager.instance.ClearVOQueue();
			SB_SoundManager.instance.PlaySound("Audio/SFX/Games/General/SndButton");
			SB_UserProfileManager.instance.CurrentProfile = SB_UserProfileManager.instance.GetProfileVO(profileId);
			if (SB_UserProfileManager.instance.CurrentProfile.name == string.Empty)
			{
				PlayOutroAndLoad("ProfileNaming");
			}
			else
			{
				PlayOutroAndLoad("TitleMenu");
			}
		}

		/// <summary>
		/// Marks the slot's profile as current so the popup handlers know which one to delete, then
		/// opens popup 1.
		/// </summary>
		protected void ProfileDeleteSelected(int profileId)
		{
			SB_SoundManager.instance.ClearVOQueue();
			SB_SoundManager.instance.PlaySound("Audio/SFX/Games/General/SndButton");
			SB_UserProfileManager.instance.CurrentProfile = SB_UserProfileManager.instance.GetProfileVO(profileId);
			ShowPopup(1);
		}

		protected override void HandleOnPopupEvent(SB_BasePopup popup, string eventType)
		{
			base.HandleOnPopupEvent(popup, eventType);
			int currentPopupType = _popupManager.CurrentPopupType;
			switch (eventType)
			{
			case "gatingSuccess":
				// From the parents gate, success leads to ParentsArea; from popup 1, it moves the
				// delete flow on to popup 2.
				if (currentPopupType == (int)PopupTypes.GATING)
				{
					LoadScene("ParentsArea");
				}
				else if (currentPopupType == 1)
				{
					ShowPopup(2);
				}
				break;
			case "optionOk":
				// Deletes the current profile and redraws its slot from the returned profile
				// object.
				SetupProfile(SB_UserProfileManager.instance.DeleteProfileData(SB_UserProfileManager.instance.CurrentProfile));
				break;
			case "optionCancel":
			case "optionClose":
				// Cancelling or closing drops the profile chosen for deletion.
				SB_UserProfileManager.instance.CurrentProfile = null;
				break;
			}
		}

		/// <summary>
		/// Only 1 to 3 map to a slot. Any other number returns null, and HideProfile or
		/// SetupProfile would then throw.
		/// </summary>
		private GameObject GetProfile(int n)
		{
			switch (n)
			{
			case 1:
				return _profile1;
			case 2:
				return _profile2;
			case 3:
				return _profile3;
			default:
				return null;
			}
		}

		private void HideProfile(int n)
		{
			GetProfile(n).SetActive(false);
		}

		/// <summary>
		/// Shows the slot for profileVO.profileId; an empty name hides its delete button. Any
		/// avatarId other than "" or "custom" is used as a sprite name, and those two get
		/// "profile_blank". For "custom", pic is also swapped for custom_pic, textured with
		/// customProfilePic.
		/// </summary>
		protected void SetupProfile(SB_ProfileVO profileVO)
		{
			GameObject profile = GetProfile(profileVO.profileId);
			profile.SetActive(true);
			SB_TextField nameField = profile.transform.Find("name").GetComponent<SB_TextField>();
			nameField.text = profileVO.name;
			if (nameField.text == string.Empty)
			{
				GameObject deleteButton = profile.transform.Find("btn_profile" + profileVO.profileId + "_delete").gameObject;
				deleteButton.SetActive(false);
			}
			tk2dSprite picSprite = profile.transform.Find("pic").GetComponent<tk2dSprite>();
			if (profileVO.avatarId != string.Empty && profileVO.avatarId != "custom")
			{
				picSprite.SetSprite(profileVO.avatarId);
			}
			else
			{
				picSprite.SetSprite("profile_blank");
			}
			GameObject pictureBorder = profile.transform.Find("picture_border").gameObject;
			GameObject customPic = profile.transform.Find("custom_pic").gameObject;
			GameObject pic = profile.transform.Find("pic").gameObject;
			if (profileVO.avatarId != "custom")
			{
				log("--not a custom pic");
				pic.SetActive(true);
				pictureBorder.SetActive(false);
				customPic.SetActive(false);
				customPic.renderer.enabled = false;
			}
			else
			{
				log("--using a custom pic");
				pic.SetActive(false);
				pictureBorder.SetActive(true);
				customPic.SetActive(true);
				MeshRenderer customPicRenderer = customPic.GetComponent<MeshRenderer>();
				customPicRenderer.renderer.material.mainTexture = profileVO.customProfilePic;
				customPicRenderer.renderer.sortingLayerID = 1;
				customPicRenderer.renderer.sortingOrder = 4;
			}
			// The coroutine below writes the name again after a delay.
			StartCoroutine(WaitThenContinueSetupProfile(profileVO));
		}

		/// <summary>
		/// Captures the name now and writes it to the slot's name field after 0.3 s, replacing
		/// whatever text the field holds by then.
		/// </summary>
		private IEnumerator WaitThenContinueSetupProfile(SB_ProfileVO profileVO)
		{
			string setname = profileVO.name;
			print("Set name to: " + setname);
			yield return new WaitForSeconds(0.3f);
			GameObject profileGameObject = GetProfile(profileVO.profileId);
			SB_TextField profileNameTextField = profileGameObject.transform.Find("name").GetComponent<SB_TextField>();
			profileNameTextField.text = setname;
			print("Set profile [" + profileVO.profileId + "] name to: " + profileVO.name + " or: " + setname);
		}

		public override void OutroStarted()
		{
			base.OutroStarted();
		}

		public override void IntroStarted()
		{
			base.IntroStarted();
		}

		/// <summary>
		/// Fills slot id from the stored profile and logs the id at error level.
		/// </summary>
		public void SetupUserProfile(int id)
		{
			SetupProfile(SB_UserProfileManager.instance.GetProfileVO(id));
			error("SetupUserProfile id: " + id);
		}

		protected override void StartLoadingNextScene()
		{
			// The Loader child is shown before the base class starts loading.
			transform.Find("Loader").gameObject.SetActive(true);
			base.StartLoadingNextScene();
		}

		protected override void OnDestroy()
		{
			// Removes the Loader object and clears the slot references before the base cleanup.
			Object.Destroy(transform.Find("Loader").gameObject);
			_profile1 = null;
			_profile2 = null;
			_profile3 = null;
			if (_titleText != null)
			{
				_titleText = null;
			}
			base.OnDestroy();
		}
	}
}
