/*
 * Scene where a typed code unlocks a content pack. Each frame, UpdateReady copies the on-screen
 * keyboard's string into the input field and hides any status message when the string changes.
 * OKBtnPressed matches the upper-cased entry against SB_Globals.PACK_CODES and unlocks a match
 * through SB_UserProfileManager. It then swaps the input field for a status message that shows the
 * result.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using ValnoNor.Controls;
using ValnoNor.Data;
using ValnoNor.User;
using ValnoNor.Utils;
using ValnoNor.Base;

namespace ValnoNor.Scenes
{
	public class SB_RedeemCodeScene:SB_BaseScene
	{
		private GameObject _textInputGameObj;
		private GameObject _statusMsgGameObj;
		
		private SB_TextField _titleText;
		private SB_TextField _codeInputText;
		private SB_TextField _statusMsgText;
		
		private string _codePromptTxt;
		private string _codeIncorrectTxt;
		private string _codeCorrectTxt;
		private string _codeUsedTxt;
		
		private SB_Button _okButton;
		private SB_Keyboard _keyboard;
		
		private string _lastKeyboardText = string.Empty;
		/// <summary>
		/// Holds the last upper-cased entry checked. Pressing OK again with the same entry does
		/// nothing, even after a miss.
		/// </summary>
		private string _lastTested = null;
		
		public SB_RedeemCodeScene():base()
		{
			
		}
		
		protected override void Start ()
		{	
			base.Start();
			_uiControls.ShowButtons(new List<string>(new string[]{"ui_back_btn"}));
			
			_okButton = transform.Find("ok_btn").GetComponent<SB_Button>();
			_keyboard = transform.Find("Keyboard").GetComponent<SB_Keyboard>();
			
			// Random.Range with ints excludes the upper bound, so logoNum is 1 to 7 and the sprite
			// is bugbies_01 to bugbies_07.
			int logoNum = 1 + UnityEngine.Random.Range(0, 7);
			tk2dBaseSprite logosSprite = transform.Find("logos/bugbies").GetComponent<tk2dBaseSprite>();
			logosSprite.SetSprite("bugbies_0" + logoNum);
		}
		
		protected override void Init()
		{
			_titleText = transform.Find("text/title").GetComponent<SB_TextField>();
			_titleText.text = SB_Utils.GetNodeValueFromConfigXML("config/copy/redeem/text", "title", "id");
			
			_codePromptTxt = SB_Utils.GetNodeValueFromConfigXML("config/copy/redeem/text", "enter_code", "id");
			_codeIncorrectTxt = SB_Utils.GetNodeValueFromConfigXML("config/copy/redeem/text", "incorrect_code", "id");
			_codeCorrectTxt = SB_Utils.GetNodeValueFromConfigXML("config/copy/redeem/text", "correct_code", "id");
			_codeUsedTxt = SB_Utils.GetNodeValueFromConfigXML("config/copy/redeem/text", "already_used", "id");
			
			_titleText = GameObject.Find("text/title").GetComponent<SB_TextField>();
			
			_textInputGameObj 	= GameObject.Find("input_code/text_input");
			_codeInputText 		= _textInputGameObj.GetComponent<SB_TextField>();
			
			_statusMsgGameObj 	= GameObject.Find("input_code/status_msg");
			_statusMsgText		= _statusMsgGameObj.GetComponent<SB_TextField>();
			_statusMsgGameObj.SetActive(false);
		}
		
		protected override void OnBtnHandler(SB_Button btn, string eventType)
		{
			base.OnBtnHandler(btn, eventType);
			
			if(eventType == "MouseUp")
			{
				switch(btn.name)
				{
					case "ok_btn":
						OKBtnPressed();
						break;
				}
			}
		}
		
		protected override void UpdateReady()
		{
			base.UpdateReady();
			
			string str = _keyboard.GetString();
			if(str != _codeInputText.text)
			{
				HideStatusMessage();
				_codeInputText.text = str;
			}
		}
		
		private void OKBtnPressed()
		{
			// Both sides are upper-cased, so the match ignores case: 'ab12' matches a configured
			// 'Ab12'.
			string enteredText = _codeInputText.text.ToUpper();
			if(enteredText == _lastTested)
			{
				return;
			}
			_lastTested = enteredText;
			
			for(int i=0; i < SB_Globals.PACK_CODES.GetLength(0); i++)
			{
				// Column 0 holds the pack number as text, parsed with int.Parse; column 1 holds
				// its code.
				string packNum 		= SB_Globals.PACK_CODES[i, 0];
				string packCode 	= SB_Globals.PACK_CODES[i, 1].ToUpper();
				bool unlocked 		= SB_UserProfileManager.instance.PackIsUnlocked(int.Parse(packNum));
				
				// The RESET entry is checked inside the loop, so it works only when PACK_CODES has
				// at least one row.
				if(enteredText == "RESET")
				{
					SB_UserProfileManager.instance.ResetPacks();
					ShowStatusMessage("Packs reset");
					return;
				}
				
				if(enteredText == packCode)
				{
					if(unlocked)
					{
						warn("CORRECT! PACK ALREADY UNLOCKED!");
						ShowStatusMessage(_codeUsedTxt);
					}
					else
					{
						warn("CORRECT! UNLOCKING PACK");
						SB_UserProfileManager.instance.UnlockPack(int.Parse(packNum));
						LogPackUnlockedEvent(int.Parse(packNum));
						ShowStatusMessage(_codeCorrectTxt);
						_keyboard.HideKeyboard();
						
						tk2dBaseSprite unlockImage = transform.Find("unlocked_content/image").gameObject.GetComponent<tk2dBaseSprite>();
						// Pack number 3, for example, shows the sprite unlock_image_3.
						unlockImage.SetSprite("unlock_image_" + packNum);
						transform.Find("unlocked_content").gameObject.SetActive(true);
					}
					
					return;
				}
			}
			
			warn("INCORRECT");
			// Clearing both the keyboard and the field keeps them equal, so UpdateReady leaves the
			// incorrect message showing until the user types again.
			_keyboard.SetString(string.Empty);
			_codeInputText.text = string.Empty;
			ShowStatusMessage(_codeIncorrectTxt);
		}
		
		private void ShowStatusMessage(string msg)
		{
			// The status message takes the input text's place, and HideStatusMessage reverses the
			// swap.
			_textInputGameObj.SetActive(false);
			_statusMsgGameObj.SetActive(true);
			_statusMsgText.text = msg;
		}
		
		private void HideStatusMessage()
		{
			_textInputGameObj.SetActive(true);
			_statusMsgGameObj.SetActive(false);
			_statusMsgText.text = string.Empty;
		}
		
		protected override void OnDestroy()
		{
			_titleText = null;
			_codeInputText = null;
			_okButton = null;
			
			// Only the keyboard component is destroyed; the other references are just cleared.
			if(_keyboard)
			{
				Destroy(_keyboard);
				_keyboard = null;
			}
			
			base.OnDestroy();
		}
	}
}
