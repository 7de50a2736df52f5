using System.Collections.Generic;
using UnityEngine;
using ValnoNor.Base;
using ValnoNor.User;
using ValnoNor.Utils;

namespace ValnoNor.Scenes
{
	/// <summary>
	/// Names the current profile ("ProfileNaming", reached from an empty slot in SB_ProfileSelectionScene). The child
	/// types the name on the keyboard and it shows as it is typed; the done key saves it in the profile and goes on to
	/// choosing the profile's picture. An empty name is not taken.
	/// </summary>
	public class SB_ProfileNamingScene : SB_BaseScene
	{
		//////////////// VARIABLES ////////////////
		private SB_Keyboard _keyboard;
		private SB_TextField _nameText;

		//////////////// INIT METHODS ////////////////
		protected override void Start()
		{
			base.Start();
			_uiControls.ShowButtons(new List<string>(new string[] { "ui_back_btn", "SB_SoundToggleControls" }));

			_keyboard = transform.Find("Keyboard").GetComponent<SB_Keyboard>();
			_keyboard.OnKeyPressed = HandleOnKeyboardPressed;
			_nameText = transform.Find("name").GetComponent<SB_TextField>();
		}

		//////////////// CALLBACK METHODS ////////////////
		private void HandleOnKeyboardPressed(int keyCode)
		{
			_nameText.text = _keyboard.GetString();
			string name = _nameText.text.Trim();

			if (keyCode == SB_Keyboard_Keys.DONE && name != string.Empty)
			{
				SB_ProfileVO profile = SB_UserProfileManager.instance.CurrentProfile;
				profile.name = name;
				SB_UserProfileManager.instance.SaveProfileData(profile);

				PlayOutroAndLoad("ProfilePicture");
			}
		}
	}
}
