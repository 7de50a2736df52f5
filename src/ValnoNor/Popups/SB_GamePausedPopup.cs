/*
 * Pause menu popup. Init looks up its five buttons, labels them from config, and sets the music
 * icon from the sound manager's mute state. Releasing a button reports the matching option. Every
 * button except music also plays the outro, and the parents area, how-to-play and menu choices are
 * logged first.
 */
using UnityEngine;
using ValnoNor.Controls;
using ValnoNor.Sound;
using ValnoNor.Utils;
using ValnoNor.UI;
using ValnoNor.Base;

namespace ValnoNor.Popups
{
	public class SB_GamePausedPopup : SB_BasePopup
	{
		//////////////// CONSTS ////////////////
		// options
		public const string OPTION_MUSIC = "optionMusic";
		public const string OPTION_PARENTS_AREA = "optionParentsArea";
		public const string OPTION_HOW_TO_PLAY = "optionHowToPlay";
		public const string OPTION_MENU = "optionMenu";


		//////////////// VARIABLES ////////////////
		private tk2dSprite _musicBtnSprite;
		private SB_Button _musicBtn;
		private SB_Button _grownUpsBtn;
		private SB_Button _helpBtn;
		private SB_Button _menuBtn;
		private SB_Button _continueBtn;


		//////////////// CONSTRUCTOR ////////////////
		public SB_GamePausedPopup() : base()
		{
		}
		

		//////////////// INIT METHODS ////////////////
		protected override void Init()
		{
			base.Init();
			
			// The sprite is found first because UpdateMusicButton, called next, sets it.
			_musicBtnSprite = transform.Find("panel/music_btn/Sprite").GetComponent<tk2dSprite>();
			UpdateMusicButton();
			
			_musicBtn = transform.Find("panel/music_btn").gameObject.GetComponent<SB_Button>();
			_grownUpsBtn = transform.Find("panel/parentsarea_btn").gameObject.GetComponent<SB_Button>();
			_helpBtn = transform.Find("panel/howtoplay_btn").gameObject.GetComponent<SB_Button>();
			_menuBtn = transform.Find("panel/menu_btn").gameObject.GetComponent<SB_Button>();
			_continueBtn = transform.Find("panel/continue_btn").gameObject.GetComponent<SB_Button>();
			
            // Labels are read from config/buttons/button using the ids music, grownups, help, menu
            // and continue.
            _musicBtn.label = SB_Utils.GetNodeValueFromConfigXML("config/buttons/button", "music", "id");
			_grownUpsBtn.label = SB_Utils.GetNodeValueFromConfigXML("config/buttons/button", "grownups", "id");
			_helpBtn.label = SB_Utils.GetNodeValueFromConfigXML("config/buttons/button", "help", "id");
			_menuBtn.label = SB_Utils.GetNodeValueFromConfigXML("config/buttons/button", "menu", "id");
			_continueBtn.label = SB_Utils.GetNodeValueFromConfigXML("config/buttons/button", "continue", "id");
		}
		
		
		//////////////// PRIVATE METHODS ////////////////
		private void UpdateMusicButton()
		{
			MonoBehaviour.print( "UpdateMusicButton SB_SoundManager.instance.muted: "+SB_SoundManager.instance.muted );
			// Unmuted shows the audio-on icon; muted shows the audio-off icon.
			if( SB_SoundManager.instance.muted == false )
			{
				_musicBtnSprite.SetSprite( "ui_button_audio_on" );
			}
			else
			{
                _musicBtnSprite.SetSprite("ui_button_audio_off");
			}
		}
	
		protected override void OnBtnHandler(SB_Button btn, string eventType)
		{
			base.OnBtnHandler(btn, eventType);
			
			if (eventType == SB_Button.BUTTON_UP)
			{
				switch (btn.name)
				{
				case "music_btn":
					// Muting toggles in place. The popup stays open, its icon is refreshed, the
					// option is reported, and the sound buttons held by SB_UIControls are updated
					// to match.
					SB_SoundManager.instance.muted = !SB_SoundManager.instance.muted;
					UpdateMusicButton();
					
					OptionChosen(OPTION_MUSIC);
					
					SB_UIControls.instance.UpdateSoundButtons();
					break;
				case "parentsarea_btn":
					LogButtonEvent("pausepopup_shop");
					OptionChosen(OPTION_PARENTS_AREA);
					PlayOutro ("Outro");
					break;
				case "howtoplay_btn":
					LogButtonEvent("pausepopup_howtoplay");
					OptionChosen(OPTION_HOW_TO_PLAY);
					PlayOutro ("Outro");
					break;
				case "menu_btn":
					LogButtonEvent("pausepopup_menu");
					OptionChosen(OPTION_MENU);
					PlayOutro ("Outro");
					break;
				case "continue_btn":
					// Continue uses the inherited OPTION_CLOSE and is not logged, unlike the three
					// menu options.
					OptionChosen(OPTION_CLOSE);
					PlayOutro ("Outro");
					break;
				}
			}
		}

		//////////////// DESTROY ////////////////
		protected override void OnDestroy()
		{
			// Only references are cleared here; the button objects themselves are not destroyed.
			_musicBtnSprite = null;
			_musicBtn = null;
			_grownUpsBtn = null;
			_helpBtn = null;
			_menuBtn = null;
			_continueBtn = null;
			
			base.OnDestroy();
		}
	}
}
