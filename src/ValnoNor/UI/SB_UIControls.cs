using System.Collections.Generic;
using UnityEngine;
using ValnoNor.Controls;
using ValnoNor.Sound;

namespace ValnoNor.UI
{
	/// <summary>
	/// The UI buttons each scene holds under its "UIControls" child: back, parents' area, menu, pause
	/// and the sound toggle. All start hidden and the scene shows the ones it uses. Presses go to
	/// OnButton's listener (the scene); the sound toggle also mutes and unmutes the sound, and its
	/// "Sprite" child shows which.
	/// </summary>
	public class SB_UIControls : MonoBehaviour
	{
		//////////////// CONSTS ////////////////
		public const string SOUND_TOGGLE = "SB_SoundToggleControls";

		private static readonly string[] BUTTON_NAMES = { "ui_back_btn", "ui_parents_area_btn", "ui_menu_btn", "ui_pause_btn", SOUND_TOGGLE };

		//////////////// EVENTS AS DELEGATES ////////////////
		public event SB_Button.ButtonDelegate OnButton;

		//////////////// VARIABLES ////////////////
		private static SB_UIControls _instance;

		private List<SB_Button> _buttons = new List<SB_Button>();

		/// <summary>
		/// The current scene's UI controls.
		/// </summary>
		public static SB_UIControls instance
		{
			get { return _instance; }
		}

		//////////////// INIT METHODS ////////////////
		private void Awake()
		{
			_instance = this;

			foreach (string buttonName in BUTTON_NAMES)
			{
				SB_Button btn = transform.Find(buttonName).GetComponent<SB_Button>();
				btn.OnButtonDown += HandleButton;
				btn.OnButtonUp += HandleButton;
				btn.gameObject.SetActive(false);
				_buttons.Add(btn);
			}
		}

		//////////////// PUBLIC METHODS ////////////////
		/// <summary>
		/// Shows the named buttons and hides the others.
		/// </summary>
		public void ShowButtons(List<string> buttonNames)
		{
			foreach (SB_Button btn in _buttons) btn.gameObject.SetActive(buttonNames.Contains(btn.name));

			UpdateSoundButtons();
		}

		public void HideButtons()
		{
			ShowButtons(new List<string>());
		}

		public void ButtonsEnabled(bool enabled)
		{
			foreach (SB_Button btn in _buttons) btn.isActive = enabled;
		}

		public GameObject GetButton(string buttonName)
		{
			return transform.Find(buttonName).gameObject;
		}

		/// <summary>
		/// Shows the sound toggle as on or off, as SB_SoundManager.muted is.
		/// </summary>
		public void UpdateSoundButtons()
		{
			tk2dSprite sprite = transform.Find(SOUND_TOGGLE + "/Sprite").GetComponent<tk2dSprite>();
			sprite.SetSprite(SB_SoundManager.instance.muted ? "ui_button_audio_off" : "ui_button_audio_on");
		}

		//////////////// CALLBACK METHODS ////////////////
		private void HandleButton(SB_Button btn, string eventType)
		{
			if (btn.name == SOUND_TOGGLE && eventType == SB_Button.BUTTON_UP)
			{
				SB_SoundManager.instance.muted = !SB_SoundManager.instance.muted;
				UpdateSoundButtons();
			}

			if (OnButton != null) OnButton(btn, eventType);
		}

		//////////////// DESTROY ////////////////
		private void OnDestroy()
		{
			if (_instance == this) _instance = null;

			OnButton = null;
		}
	}
}
