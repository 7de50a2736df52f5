/*
 * Runs the profile picture screen. The player picks a stock avatar from a carousel or, when a
 * device camera exists, takes a photo, and OK saves the choice to the current profile. Start finds
 * the scene objects, lays out the carousel and the optional camera button along the bottom, and
 * fills the carousel from SB_Globals.AVATARS_CAROUSEL. Update drives a small page state: the
 * carousel first slides up into place, and after that taps select avatars. Popup events re-enable
 * the carousel and turn a saved photo into the "custom" avatar. OK plays the welcome outro, and
 * the scene then leads to ProfileSelection.
 */
using ValnoNor.Base;
using ValnoNor.History;
using ValnoNor.Popups;
using ValnoNor.Cam;
using ValnoNor.Controls;
using ValnoNor.Sound;
using ValnoNor.UI;
using ValnoNor.User;
using ValnoNor.Utils;
using UnityEngine;
using System.Collections.Generic;

namespace ValnoNor.Scenes
{
	public class SB_ProfilePictureScene : SB_BaseScene
	{
		public const string STATE_PIC_CHOSEN = "statePicChosen";
		/// <summary>
		/// Page states read by Update. _pageState starts at 0 (PSTATE_CAROUSELON), so the carousel
		/// slides in first; once it reaches its target, the state becomes PSTATE_READY and taps
		/// select avatars.
		/// </summary>
		private const int PSTATE_CAROUSELON = 0;
		private const int PSTATE_CAROUSELSCROLL = 3;
		private const int PSTATE_READY = 1;
		private const int PSTATE_CAROUSELOFF = 2;
		private SB_TextField _titleText;
		private SB_TextField _titleWelcome;
		private tk2dSprite _profileAvatar;
		private tk2dSprite _profileAvatarBorder;
		private DynamicText _profileNameText;
		private SB_CameraImage _customAvatar;
		private GameObject _profile;
		private tk2dSpriteAnimator _paper;
		private SB_BaseCarousel _carousel;
		private List<GameObject> _carouselItems = new List<GameObject>();
		private GameObject _carouselItemPrefab;
		/// <summary>
		/// Starts as the first stock picture, so OK is accepted before any tap. It is later
		/// replaced by an AVATARS entry or by "custom".
		/// </summary>
		private string _selectedPicId = "profile_1";
		private GameObject _okButton;
		private SB_Button _cameraButton;
		/// <summary>
		/// Set from SB_Camera.CameraExists() in Start. It decides the carousel's left offset and
		/// whether the camera button is shown and moved.
		/// </summary>
		private bool _cameraActive;
		private bool _selectionMade;
		private bool _photoTaken;
		private float _screenWidth;
		private float _screenHeight;
		/// <summary>
		/// Bottom-strip geometry computed in SetupCarousel and used by Update to slide the carousel
		/// and the camera button.
		/// </summary>
		private float _carouselHeight;
		private float _carouselWidth;
		private float _carouselTop;
		private int _pageState;
		/// <summary>
		/// Slide speed in scene units per second.
		/// </summary>
		private float _carouselSpeed = 200f;
		/// <summary>
		/// Counts down in the ready state. It starts at 0, so the first ready frame calls PlayIdle,
		/// which here only restarts the _idleMax (10 s) countdown.
		/// </summary>
		private float _idleCounter;
		private float _idleMax = 10f;
		private int _idleNum = 1;

		private void resetIdle()
		{
			_idleCounter = _idleMax;
		}

		public void PlayIdle()
		{
			resetIdle();
		}

		/// <summary>
		/// Order matters: _cameraActive must be known before SetupCarousel reads it, and the
		/// carousel and the item template must both be found before the items are built and handed
		/// to _carousel.SetupItems.
		/// </summary>
		protected override void Start()
		{
			base.Start();
			_uiControls.ShowButtons(new List<string>(new string[] { "ui_back_btn", "SB_SoundToggleControls", "ui_parents_area_btn" }));
			// Width is scaled by the zoom ratio, while height is used as is. SetupCarousel and
			// Update both rely on this difference.
			_screenWidth = ZoomPoint(tk2dCamera.Instance.ScreenExtents.size.x);
			_screenHeight = tk2dCamera.Instance.ScreenExtents.size.y;
			_profile = transform.Find("profile").gameObject;
			_profileAvatar = _profile.transform.Find("avatar").GetComponent<tk2dSprite>();
			_profileAvatarBorder = _profile.transform.Find("avatar_border").GetComponent<tk2dSprite>();
			_profileNameText = _profile.transform.Find("name").GetComponent<DynamicText>();
			_customAvatar = _profile.transform.Find("custom_avatar").GetComponent<SB_CameraImage>();
			_customAvatar.SetupImageLoader(100, 160);
			// The photo and its border stay hidden until a photo is chosen; until then the stock
			// avatar shows the default id.
			_customAvatar.renderer.enabled = false;
			_profileAvatarBorder.renderer.enabled = false;
			_profileAvatar.SetSprite(_selectedPicId);
			_carouselItemPrefab = transform.Find("CarouselItem").gameObject;
			_okButton = transform.Find("ok_btn").gameObject;
			// Hidden until IntroComplete, so OK cannot be pressed during the intro.
			_okButton.SetActive(false);
			_cameraActive = SB_Camera.CameraExists();
			// Bool's string form makes this "CameraExists_True" or "CameraExists_False".
			LogSceneEvent("CameraExists_" + _cameraActive, null, false);
			SetupCarousel();
			SetupCarouselItems();
			_carousel.SetupItems(_carouselItems);
			// Animation states handed to the controller; "OutroWelcome" is the one played when OK
			// is accepted.
			_animationStates = new List<string>(new string[] { "Intro", "Outro", "OutroWelcome" });
			_animationController.animationStates = _animationStates;
		}

		/// <summary>
		/// Lays out the bottom strip. Example with a zoom ratio of 1, a 1024 x 768 screen and a
		/// 200-high background: _carouselTop = -384 + 200 = -184, so the carousel and camera button
		/// start at y = -384 - 92 = -476, and Update later raises them to -292.
		/// </summary>
		private void SetupCarousel()
		{
			_carousel = transform.Find("Carousel").gameObject.GetComponent<SB_BaseCarousel>();
			// A left offset of 130 keeps the first items clear of the camera button's 140-wide
			// slot; without a camera, 10 is used.
			if (_cameraActive)
			{
				_carousel.carouselOffsets.left = 130f;
			}
			else
			{
				_carousel.carouselOffsets.left = 10f;
			}
			_carousel.SetupBounds();
			tk2dBaseSprite carouselBackground = transform.Find("Carousel/CarouselBackground").gameObject.GetComponent<tk2dBaseSprite>();
			_carouselWidth = carouselBackground.GetBounds().size.x;
			// Width is taken as is, but height is divided by the zoom ratio, which is the inverse
			// of ZoomPoint.
			_carouselHeight = carouselBackground.GetBounds().size.y / (SB_GameCamera.defaultZoom / tk2dCamera.Instance.ZoomFactor);
			// For a centre-anchored sprite in a view centred on x = 0, this puts the background's
			// left edge on the screen's left edge. For example, 1200 wide on a 1024 screen gives x
			// = 88.
			float backgroundX = (_carouselWidth - _screenWidth) / 2f;
			transform.Find("Carousel/CarouselBackground").transform.position = new Vector3(backgroundX, carouselBackground.transform.position.y, carouselBackground.transform.position.z);
			float cameraSlotWidth = 140f;
			// Centres the button in a 140-wide slot at the left edge: on a 1024 screen, (140 -
			// 1024) / 2 = -442.
			float cameraButtonX = (cameraSlotWidth - _screenWidth) / 2f;
			_carouselTop = -ZoomPoint(_screenHeight) / 2f + _carouselHeight;
			// Stays disabled until Update has slid it into place and calls Enable.
			_carousel.Disable();
			// Starts at -screenHeight/2 + _carouselTop/2; Update raises it to -screenHeight/2 -
			// _carouselTop/2, so the slide distance equals the size of _carouselTop.
			_carousel.transform.position = new Vector3(_carousel.transform.position.x, -_screenHeight / 2f + _carouselTop / 2f, _carousel.transform.position.z);
			_cameraButton = transform.Find("CameraButton").GetComponent<SB_Button>();
			_cameraButton.transform.position = new Vector3(cameraButtonX, -_screenHeight / 2f + _carouselTop / 2f, _cameraButton.transform.position.z);
			if (!_cameraActive)
			{
				_cameraButton.gameObject.SetActive(false);
			}
			// Bounds are set up again once the offset, position and disabled state are all in
			// place.
			_carousel.SetupBounds();
		}

		/// <summary>
		/// Converts a screen size to scene units as pt times defaultZoom / ZoomFactor; for example,
		/// 1024 at a ratio of 2 gives 2048.
		/// </summary>
		private float ZoomPoint(float pt)
		{
			return pt * (SB_GameCamera.defaultZoom / tk2dCamera.Instance.ZoomFactor);
		}

		public override void IntroComplete()
		{
			base.IntroComplete();
			_okButton.SetActive(true);
		}

		/// <summary>
		/// id is the tapped item's objectId, which is its index in AVATARS_CAROUSEL, but the sprite
		/// name is read from AVATARS, so the two arrays must line up by index. The method switches
		/// the display back to the stock sprite and clears _photoTaken.
		/// </summary>
		private void SelectAvatar(int id)
		{
			SB_SoundManager.instance.PlaySound("Audio/SFX/Games/General/SndBoxAppear");
			_selectionMade = true;
			_profileAvatar.renderer.enabled = true;
			_customAvatar.renderer.enabled = false;
			_profileAvatar.SetSprite(SB_Globals.AVATARS[id]);
			_selectedPicId = SB_Globals.AVATARS[id];
			_profileAvatarBorder.renderer.enabled = false;
			warn("_selectedPicId: " + _selectedPicId);
			_photoTaken = false;
		}

		/// <summary>
		/// Shows the photo saved for the current profile, loaded under "custom" plus its profileId,
		/// together with its border. SB_ProfileSelectionScene checks for the "custom" id stored
		/// here and shows customProfilePic instead of a sprite.
		/// </summary>
		private void HandleCustomAvatarSelected()
		{
			_selectionMade = true;
			_profileAvatar.renderer.enabled = false;
			_customAvatar.renderer.enabled = true;
			_customAvatar.LoadImage("custom" + SB_UserProfileManager.instance.CurrentProfile.profileId);
			_profileAvatarBorder.renderer.enabled = true;
			_selectedPicId = "custom";
			_photoTaken = true;
		}

		/// <summary>
		/// Reads _carousel, so it relies on SetupCarousel having assigned it.
		/// </summary>
		protected override void Init()
		{
			_titleText = GameObject.Find("text/title").GetComponent<SB_TextField>();
			_titleWelcome = GameObject.Find("text/welcome").GetComponent<SB_TextField>();
			_titleText.text = SB_Utils.GetNodeValueFromConfigXML("config/copy/profile_picture/text", "title");
			_titleWelcome.text = SB_Utils.GetNodeValueFromConfigXML("config/copy/profile_picture/text", "welcome");
			SetProfileName();
			_carousel.PlaceAtPoint(8);
		}

		private void SetProfileName()
		{
			SB_ProfileVO currentProfile = SB_UserProfileManager.instance.CurrentProfile;
			// With no current profile, the name label keeps whatever text it already had.
			if (_profileNameText != null && currentProfile != null)
			{
				_profileNameText.SetText(currentProfile.name);
			}
		}

		/// <summary>
		/// Builds one copy of the hidden CarouselItem template per AVATARS_CAROUSEL entry. Each
		/// copy keeps its index as objectId and its sprite name as objectRef.
		/// </summary>
		private void SetupCarouselItems()
		{
			for (int i = 0; i < SB_Globals.AVATARS_CAROUSEL.Length; i++)
			{
				GameObject carouselItem = (GameObject)Object.Instantiate(_carouselItemPrefab, default(Vector3), Quaternion.identity);
				tk2dBaseSprite itemSprite = carouselItem.GetComponent<tk2dBaseSprite>();
				SB_CarouselDataItem itemData = carouselItem.GetComponent<SB_CarouselDataItem>();
				itemData.objectId = i;
				itemData.objectRef = SB_Globals.AVATARS_CAROUSEL[i];
				itemSprite.SetSprite(SB_Globals.AVATARS_CAROUSEL[i]);
				_carouselItems.Add(carouselItem);
			}
		}

		/// <summary>
		/// True for any non-empty id. Ids start as "profile_1" and are only replaced by AVATARS
		/// entries or "custom", so this fails only if an AVATARS entry is empty.
		/// </summary>
		private bool ProfilePicIsValid()
		{
			if (_selectedPicId != string.Empty)
			{
				return true;
			}
			return false;
		}

		protected override void OnBtnHandler(SB_Button btn, string eventType)
		{
			base.OnBtnHandler(btn, eventType);
			// Only button releases act here; other event types only reach the base handler.
			if (eventType != "MouseUp")
			{
				return;
			}
			switch (btn.name)
			{
			case "ui_parents_area_btn":
				ShowPopup((int)PopupTypes.GATING);
				break;
			case "ok_btn":
				// avatarId is saved only when a current profile exists, but the state change and
				// the outro happen either way.
				if (ProfilePicIsValid())
				{
					SB_SoundManager.instance.ClearVOQueue();
					SB_SoundManager.instance.PlaySound("Audio/SFX/Games/General/SndButton");
					SB_ProfileVO currentProfile = SB_UserProfileManager.instance.CurrentProfile;
					if (currentProfile != null)
					{
						LogSceneEvent("ProfilePic_" + _selectedPicId, null, false);
						currentProfile.avatarId = _selectedPicId;
						SB_UserProfileManager.instance.SaveProfileData(currentProfile);
					}
					SB_UIControls.instance.HideButtons();
					SetState(STATE_PIC_CHOSEN);
					_okButton.SetActive(false);
					_carousel.Disable();
					// OK is hidden and the carousel frozen, so nothing can be picked while the
					// welcome outro plays.
					_animationController.PlayAnimation("OutroWelcome");
				}
				break;
			case "CameraButton":
				SB_SoundManager.instance.ClearVOQueue();
				SB_SoundManager.instance.PlaySound("Audio/SFX/Games/General/SndButton");
				// The carousel stays disabled while popup 7 is open; "popupClosed" or "photoSaved"
				// in HandleOnPopupEvent enables it again.
				_carousel.Disable();
				ShowPopup(7);
				break;
			}
		}

		public override void PlayOutro(string stateName = "Outro")
		{
			base.PlayOutro(stateName);
			// OK is hidden again so it cannot be pressed during the outro.
			_okButton.SetActive(false);
		}

		protected override void HandleOnPopupEvent(SB_BasePopup popup, string eventType)
		{
			base.HandleOnPopupEvent(popup, eventType);
			int currentPopupType = _popupManager.CurrentPopupType;
			switch (eventType)
			{
			case "popupClosed":
				_carousel.Enable();
				break;
			case "gatingSuccess":
				if (currentPopupType == (int)PopupTypes.GATING)
				{
					LoadScene("ParentsArea");
				}
				break;
			case "photoSaved":
				// A saved photo becomes the avatar only when it comes from popup 7, but the
				// carousel is re-enabled in every case.
				if (currentPopupType == 7)
				{
					HandleCustomAvatarSelected();
				}
				_carousel.Enable();
				break;
			}
		}

		public void PlayEndVO()
		{
		}

		/// <summary>
		/// This method and the welcome animation callback both lead to ProfileSelection.
		/// </summary>
		public void EndingComplete()
		{
			PlayOutroAndLoad("ProfileSelection");
		}

		/// <summary>
		/// The signature matches a tk2dSpriteAnimator clip-completed callback.
		/// </summary>
		private void OnWelcomeCelebrateComplete(tk2dSpriteAnimator animator, tk2dSpriteAnimationClip clip)
		{
			PlayOutroAndLoad("ProfileSelection");
		}

		/// <summary>
		/// Per-frame page state machine. Movement uses _carouselSpeed * Time.deltaTime, so a slide
		/// takes the same time at any frame rate.
		/// </summary>
		protected override void Update()
		{
			base.Update();
			if (_pageState == PSTATE_READY)
			{
				if (Input.GetMouseButtonUp(0))
				{
					resetIdle();
					// A null result means the release was not on an item, so nothing is selected.
					SB_CarouselDataItem tapped = _carousel.GetTapped();
					if (tapped != null)
					{
						SelectAvatar(tapped.objectId);
					}
				}
				_idleCounter -= Time.deltaTime;
				if (_idleCounter <= 0f)
				{
					PlayIdle();
				}
			}
			else if (_pageState == PSTATE_CAROUSELOFF)
			{
				// Lowers the carousel until its y is at or below -screenHeight/2 + _carouselTop.
				// There is no clamp, so the last step may go past that point.
				if (_carousel.transform.position.y > -_screenHeight / 2f + _carouselTop)
				{
					_carousel.transform.position = new Vector3(_carousel.transform.position.x, _carousel.transform.position.y - _carouselSpeed * Time.deltaTime, _carousel.transform.position.z);
					// The camera button moves only when a camera exists; otherwise SetupCarousel
					// deactivated it.
					if (_cameraActive)
					{
						_cameraButton.transform.position = new Vector3(_cameraButton.transform.position.x, _cameraButton.transform.position.y - _carouselSpeed * Time.deltaTime, _cameraButton.transform.position.z);
					}
				}
			}
			else if (_pageState == PSTATE_CAROUSELON)
			{
				// Moves up only while the next step stays below the resting y, and otherwise snaps
				// exactly onto it. From -476 to -292 at 200 units/s, this takes about 0.92 s.
				if (_carousel.transform.position.y + _carouselSpeed * Time.deltaTime < -_screenHeight / 2f - _carouselTop / 2f)
				{
					_carousel.transform.position = new Vector3(_carousel.transform.position.x, _carousel.transform.position.y + _carouselSpeed * Time.deltaTime, _carousel.transform.position.z);
					if (_cameraActive)
					{
						_cameraButton.transform.position = new Vector3(_cameraButton.transform.position.x, _cameraButton.transform.position.y + _carouselSpeed * Time.deltaTime, _cameraButton.transform.position.z);
					}
				}
				else
				{
					_carousel.transform.position = new Vector3(_carousel.transform.position.x, -_screenHeight / 2f - _carouselTop / 2f, _carousel.transform.position.z);
					if (_cameraActive)
					{
						_cameraButton.transform.position = new Vector3(_cameraButton.transform.position.x, -_screenHeight / 2f - _carouselTop / 2f, _cameraButton.transform.position.z);
					}
					// Once in place, the carousel is enabled and scrolled with ScrollOn(2, 0.7f),
					// and taps are accepted from the next frame.
					_carousel.Enable();
					_carousel.ScrollOn(2, 0.7f);
					_pageState = PSTATE_READY;
				}
			}
		}

		protected override void StartLoadingNextScene()
		{
			// The Loader child is shown before the base class starts loading.
			transform.Find("Loader").gameObject.SetActive(true);
			base.StartLoadingNextScene();
		}

		protected override void OnDestroy()
		{
			// Destroys the Loader object and the cached components, then clears the remaining
			// references before the base cleanup.
			Object.Destroy(transform.Find("Loader").gameObject);
			_profile = null;
			if (_titleText != null)
			{
				Object.Destroy(_titleText);
				_titleText = null;
			}
			if (_titleWelcome != null)
			{
				Object.Destroy(_titleWelcome);
				_titleWelcome = null;
			}
			if (_profileAvatar != null)
			{
				Object.Destroy(_profileAvatar);
				_profileAvatar = null;
			}
			if (_profileAvatarBorder != null)
			{
				Object.Destroy(_profileAvatarBorder);
				_profileAvatarBorder = null;
			}
			if (_profileNameText != null)
			{
				Object.Destroy(_profileNameText);
				_profileNameText = null;
			}
			if (_carousel != null)
			{
				Object.Destroy(_carousel);
				_carousel = null;
			}
			if (_cameraButton != null)
			{
				Object.Destroy(_cameraButton);
				_cameraButton = null;
			}
			_carouselItems = null;
			_carouselItemPrefab = null;
			_okButton = null;
			base.OnDestroy();
		}
	}
}
