/*
 * Quit confirmation popup with the fixed text "Are you sure?". Releasing cancel_btn or ok_btn
 * reports OPTION_CANCEL or OPTION_OK and then plays the outro.
 */
using UnityEngine;
using ValnoNor.Base;
using ValnoNor.Controls;

namespace ValnoNor.Popups
{
	public class SB_GameQuitPopup : SB_BasePopup
	{
		//////////////// CONSTS ////////////////
		// options
		public const string OPTION_CANCEL = "optionCancel";
		public const string OPTION_OK = "optionOk";

		//////////////////////////// OVERRIDE METHODS ////////////////////////////
		
		protected override void Init()
		{
			base.Init();
			
			SetText("Are you sure?", string.Empty);
		}

		#region CALLBACKS 
		
		protected override void OnBtnHandler(SB_Button btn, string eventType)
		{
			base.OnBtnHandler(btn, eventType);
			
			// Only BUTTON_UP events act; other event types and unknown button names end after the
			// base handler.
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
		
		#endregion
	}
}
