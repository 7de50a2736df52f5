/*
 * Confirmation popup for deleting the current user profile. It shows that profile's picture and
 * name, then reports OPTION_CANCEL or OPTION_OK and plays its outro when a button is released.
 */
using UnityEngine;
using ValnoNor.Base;
using ValnoNor.Controls;
using ValnoNor.User;
using ValnoNor.Utils;

namespace ValnoNor.Popups
{
	public class SB_ConfirmProfileDeletePopup : SB_BasePopup
	{
		//////////////// CONSTS ////////////////
		// options
		public const string OPTION_CANCEL = "optionCancel";
		public const string OPTION_OK = "optionOk";

		//////////////// VARIABLES ////////////////
		private MeshRenderer _customPic;
		private tk2dSprite _profilePic;
		private SB_TextField _profileNameText;

        //////////////// INIT ////////////////
        protected override void Start ()
		{
			// GameObject.Find searches every active object in the scene by this path, not just
			// this popup's children.
			_customPic = GameObject.Find( "panel/profile/custom_pic" ).GetComponent<MeshRenderer>();
			_profilePic = GameObject.Find( "panel/profile/pic" ).GetComponent<tk2dSprite>();
			_profileNameText = GameObject.Find( "panel/profile/name" ).GetComponent<SB_TextField>();
			
			base.Start();
		}
		
		protected override void Init()
		{
			base.Init();
			
			SB_ProfileVO profileVO = SB_UserProfileManager.instance.CurrentProfile;

			MonoBehaviour.print("init delete: "+(profileVO != null ? profileVO.avatarId : null));
			// With no current profile, the pictures and name keep their scene contents. A "custom"
			// avatar shows the stored texture and hides the sprite. Any other non-empty id selects
			// that sprite and hides the custom picture. An empty id leaves both visible.
			if ( profileVO != null )
			{
				if ( profileVO.avatarId == "custom" )
				{
					_customPic.renderer.material.mainTexture = profileVO.customProfilePic;
					_profilePic.gameObject.SetActive(false);
				}
				else if ( profileVO.avatarId.Length > 0 )
				{
					_profilePic.SetSprite( profileVO.avatarId );
					_customPic.gameObject.SetActive(false);
				}
				
				_profileNameText.text = profileVO.name;
			}
		}
		
		protected override void OnBtnHandler(SB_Button btn, string eventType)
		{
			base.OnBtnHandler(btn, eventType);
			
			if (eventType == SB_Button.BUTTON_UP)
			{
				switch (btn.name)
				{
				case "cancel_btn":
					OptionChosen(OPTION_CANCEL);
					PlayOutro ("Outro");
					break;
				case "ok_btn":
					OptionChosen(OPTION_OK);
					PlayOutro ("Outro");
					break;
				}
			}
		}

		//////////////// DESTROY ////////////////
		protected override void OnDestroy()
		{
			if( _profileNameText != null )
            {
				// Destroy on a component removes just that component, not its GameObject. The
				// custom picture's renderer is only dereferenced.
				GameObject.Destroy( _profileNameText );
				_profileNameText = null;
			}
			if( _profilePic != null )
            {
				GameObject.Destroy( _profilePic );
				_profilePic = null;
			}
			if( _customPic != null )
            {
				_customPic = null;
			}
			
			base.OnDestroy();
		}
	}
}
