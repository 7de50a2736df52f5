/*
 * Parents area scene with five buttons whose visibility and layout depend on network reachability.
 * Init fills the title and labels from the config XML, calls SetupButtons to place the visible
 * buttons on fixed x slots, and caches a tagged web view handler if one exists. A MouseUp on a
 * button logs it, then plays an outro into another scene, loads the generic web view scene, or,
 * for rate app, opens a platform-specific store link.
 */
using UnityEngine;
using System.Collections.Generic;
using ValnoNor.Controls;
using ValnoNor.Data;
using ValnoNor.Utils;
using ValnoNor.WebView;
using ValnoNor.Base;

namespace ValnoNor.Scenes
{
	public class SB_ParentsAreaScene:SB_BaseScene
	{
		private SB_TextField 	_titleText;
		/// <summary>
		/// Five x slots 81 units apart, centred on 0. SetupButtons uses -81, 0 and 81 for three
		/// buttons, or slot 2 alone for one.
		/// </summary>
		private int[] 			BUTTON_POSITIONS = new int[] {-162, -81, 0, 81, 162};
		
		protected SB_WebViewHandler _webViewHandler;
		
		private SB_Button _redeemCodeBtn;
		private SB_Button _moreGamesBtn;
		private SB_Button _moreInfoBtn;
		private SB_Button _helpBtn;
		private SB_Button _rateAppBtn;
		
		public SB_ParentsAreaScene():base()
		{
			
		}
		
		protected override void Start ()
		{	
			GameObject webViewGameObj = transform.Find("WebViewHolder").gameObject;
			
			base.Start();
			_uiControls.ShowButtons(new List<string>(new string[]{"ui_back_btn"}));
		}
		
		protected override void Init()
		{
			_titleText = transform.Find("text/title").GetComponent<SB_TextField>();
			_titleText.text = SB_Utils.GetNodeValueFromConfigXML("config/copy/parents/text", "title", "id");
			
			_redeemCodeBtn	= transform.Find("redeem_code_btn").gameObject.GetComponent<SB_Button>();
			_moreGamesBtn	= transform.Find("more_games_btn").gameObject.GetComponent<SB_Button>();
			_moreInfoBtn	= transform.Find("more_info_btn").gameObject.GetComponent<SB_Button>();
			_helpBtn		= transform.Find("help_btn").gameObject.GetComponent<SB_Button>();
			_rateAppBtn		= transform.Find("rate_app_btn").gameObject.GetComponent<SB_Button>();
			
			_redeemCodeBtn.label 	   = SB_Utils.GetNodeValueFromConfigXML("config/buttons/button", "redeemcode", "id");
			_moreGamesBtn.label 	   = SB_Utils.GetNodeValueFromConfigXML("config/buttons/button", "moregames", "id");
			_moreInfoBtn.label 		= SB_Utils.GetNodeValueFromConfigXML("config/buttons/button", "moreinfo", "id");
			_helpBtn.label 			   = SB_Utils.GetNodeValueFromConfigXML("config/buttons/button", "help", "id");
			_rateAppBtn.label 		= SB_Utils.GetNodeValueFromConfigXML("config/buttons/button", "rateapp", "id");
			
			SetupButtons();
			
			// The handler is found by tag anywhere in the loaded scenes, and it stays null when no
			// object carries the tag.
			GameObject webViewObj = GameObject.FindGameObjectWithTag("WebView");			
			if(webViewObj != null)
			{
				_webViewHandler = webViewObj.GetComponent<SB_WebViewHandler>();
			}
		}
		
		private void SetupButtons()
		{
			// All placed buttons take the help button's world y, so they stay on one row.
			float buttonsYPosition = _helpBtn.transform.position.y;
			
			if(Application.internetReachability != NetworkReachability.NotReachable)
			{
				_redeemCodeBtn.gameObject.SetActive(false);
				_moreGamesBtn.gameObject.SetActive(true);
				_moreInfoBtn.gameObject.SetActive(true);
				_helpBtn.gameObject.SetActive(false);
				_rateAppBtn.gameObject.SetActive(true);
				
				// World positions are set from a Vector2, so z becomes 0.
				_moreGamesBtn.transform.position 	= new Vector2(BUTTON_POSITIONS[1], buttonsYPosition);
				_moreInfoBtn.transform.position		= new Vector2(BUTTON_POSITIONS[2], buttonsYPosition);
				_rateAppBtn.transform.position 		= new Vector2(BUTTON_POSITIONS[3], buttonsYPosition);	
			}
			else
			{
				// The more info button isn't set active here, so it keeps whatever state the scene
				// gave it and is centred alone.
				_redeemCodeBtn.gameObject.SetActive(false);
				_moreGamesBtn.gameObject.SetActive(false);
				_helpBtn.gameObject.SetActive(false);
				_rateAppBtn.gameObject.SetActive(false);
				
				_moreInfoBtn.transform.position	= new Vector2(BUTTON_POSITIONS[2], buttonsYPosition);
			}
		}
		
		protected override void OnBtnHandler(SB_Button btn, string eventType)
		{
			base.OnBtnHandler(btn, eventType);
			
			if(eventType == "MouseUp")
			{
				// Only the rate app case sets URL. The other cases leave it empty, so no external
				// link opens for them.
				string URL = string.Empty;
				
				switch(btn.name)
				{
					case "redeem_code_btn":
						LogButtonEvent("redeem");
						PlayOutroAndLoad("RedeemCode");
						break;
					case "more_info_btn":
						LogButtonEvent("moreinfo");
						PlayOutroAndLoad("MoreInfo");
						break;
					case "more_games_btn":
						LogButtonEvent("moregames");
						KeyValueObject init = new KeyValueObject();
						init.SetKeyValue("name", "Webview_MoreGames");
						init.SetKeyValue("url", SB_Utils.GetNodeValueFromConfigXML("config/links/link", "parents_more_games", "id"));
						init.SetKeyValue("url_offline", SB_Utils.GetNodeValueFromConfigXML("config/links/link", "parents_more_games_offline", "id"));
						LoadScene("WebViewGeneric", init);
						break;
					case "help_btn":
						LogButtonEvent("help");
						PlayOutroAndLoad("Help");
						break;
					case "rate_app_btn":
						LogButtonEvent("rateapp");
						// Defaults to the iOS link and is replaced for Google Play, Amazon or
						// Samsung builds. On Amazon, for example, the configured link is passed
						// through SB_Utils.ParseAmazonStoreLink before it is opened.
						URL = SB_Utils.GetNodeValueFromConfigXML("config/links/link", "parents_rate_app_ios", "id");
						if(SB_Globals.PLATFORM_ID == SB_BuildPlatforms.GooglePlay)
						{
							URL = SB_Utils.GetNodeValueFromConfigXML("config/links/link", "parents_rate_app_android", "id");
						}
						else if(SB_Globals.PLATFORM_ID == SB_BuildPlatforms.Amazon)
						{
							URL = SB_Utils.GetNodeValueFromConfigXML("config/links/link", "parents_rate_app_android_amazon", "id");
							URL = SB_Utils.ParseAmazonStoreLink(URL);
						}
						else if(SB_Globals.PLATFORM_ID == SB_BuildPlatforms.Samsung)
						{
							URL = SB_Utils.GetNodeValueFromConfigXML("config/links/link", "parents_rate_app_android_samsung", "id");
						}
						break;
				}
				
				if(URL != string.Empty)
				{
					log("url: " + URL);
					OpenExternalLink(URL);
				}
			}
		}
		
		protected override void OnDestroy()
		{
			// Only the title text and web view handler components are destroyed; the buttons are
			// just dereferenced.
			if(_titleText) 
			{
				Destroy(_titleText);
				_titleText = null;
			}
			if(_webViewHandler)
			{
				Destroy(_webViewHandler);
				_webViewHandler = null;
			}
			
			_redeemCodeBtn = null;
			_moreGamesBtn = null;
			_moreInfoBtn = null;
			_helpBtn = null;
			_rateAppBtn = null;
			
			
			base.OnDestroy();
		}
	}
}
