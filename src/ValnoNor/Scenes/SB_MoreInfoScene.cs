/*
 * Scene with four info links: terms, privacy, contact and disclaimer. Init fills the title and
 * button labels from the config XML. A MouseUp on a button logs it, then opens the WebViewGeneric
 * scene with a key-value object that names the page and gives its online and offline URLs, also
 * taken from the config. DoContactUs builds a mailto link from the configured address, subject and
 * body, and OnDestroy removes the cached components.
 */
using UnityEngine;
using System.Collections.Generic;
using ValnoNor.Controls;
using ValnoNor.Data;
using ValnoNor.Utils;
using ValnoNor.Base;

namespace ValnoNor.Scenes
{
	public class SB_MoreInfoScene:SB_BaseScene
	{
		private SB_TextField _titleText;
		
		private SB_Button _termsBtn;
		private SB_Button _privacyBtn;
		private SB_Button _contactBtn;
		private SB_Button _disclaimerBtn;
		
		public SB_MoreInfoScene():base()
		{
			
		}
		
		protected override void Start ()
		{	
			base.Start ();
			
			// Runs after base.Start and passes a list holding only the back button to the shared
			// UI controls.
			_uiControls.ShowButtons(new List<string>(new string[]{"ui_back_btn"}));	
		}
		
		protected override void Init()
		{
			_titleText = GameObject.Find("text/title").GetComponent<SB_TextField>();
			// Each text is looked up under a config path by the value of its id attribute, here
			// title.
			_titleText.text = SB_Utils.GetNodeValueFromConfigXML("config/copy/more_info/text", "title", "id");
			
			_termsBtn	= transform.Find("terms_btn").gameObject.GetComponent<SB_Button>();
			_privacyBtn	= transform.Find("privacy_btn").gameObject.GetComponent<SB_Button>();
			_contactBtn	= transform.Find("contact_btn").gameObject.GetComponent<SB_Button>();
			_disclaimerBtn	= transform.Find("disclaimer_btn").gameObject.GetComponent<SB_Button>();
			
			_termsBtn.label 	   = SB_Utils.GetNodeValueFromConfigXML("config/buttons/button", "terms", "id");
			_privacyBtn.label 	   = SB_Utils.GetNodeValueFromConfigXML("config/buttons/button", "privacy", "id");
			_contactBtn.label 	   = SB_Utils.GetNodeValueFromConfigXML("config/buttons/button", "contact", "id");
			_disclaimerBtn.label = SB_Utils.GetNodeValueFromConfigXML("config/buttons/button", "disclaimer", "id");
		}
		
		protected override void OnBtnHandler(SB_Button btn, string eventType)
		{
			base.OnBtnHandler(btn, eventType);
			
			if(eventType == "MouseUp")
			{
				string URL = string.Empty;
				switch(btn.name)
				{
					case "terms_btn":
						LogButtonEvent("terms");
						// The name, url and url_offline keys match those SB_WebViewGenericScene
						// reads from SB_BaseScene.SCENE_CONFIG_OBJECT. The name becomes that
						// scene's tracking name, and url_offline is loaded from the app's Android
						// assets when there is no network.
						KeyValueObject init = new KeyValueObject();
						init.SetKeyValue("name", "Webview_Terms");
						init.SetKeyValue("url", SB_Utils.GetNodeValueFromConfigXML("config/links/link", "moreinfo_terms", "id"));
						init.SetKeyValue("url_offline", SB_Utils.GetNodeValueFromConfigXML("config/links/link", "moreinfo_terms_offline", "id"));
						LoadScene("WebViewGeneric", init);
						break;
					case "privacy_btn":
						LogButtonEvent("privacy");
						// Reuses the init variable declared in the terms case, since switch
						// sections share one scope in C#.
						init = new KeyValueObject();
						init.SetKeyValue("name", "Webview_Privacy");
						init.SetKeyValue("url", SB_Utils.GetNodeValueFromConfigXML("config/links/link", "moreinfo_privacy", "id"));
						init.SetKeyValue("url_offline", SB_Utils.GetNodeValueFromConfigXML("config/links/link", "moreinfo_privacy_offline", "id"));
						LoadScene("WebViewGeneric", init);
						break;
					case "contact_btn":
						LogButtonEvent("contact");
						init = new KeyValueObject();
						init.SetKeyValue("name", "Webview_ContactUs");
						init.SetKeyValue("url", SB_Utils.GetNodeValueFromConfigXML("config/links/link", "moreinfo_contact_us", "id"));
						init.SetKeyValue("url_offline", SB_Utils.GetNodeValueFromConfigXML("config/links/link", "moreinfo_contact_us_offline", "id"));
						LoadScene("WebViewGeneric", init);
						break;
					case "disclaimer_btn":
						LogButtonEvent("disclaimer");
						init = new KeyValueObject();
						init.SetKeyValue("name", "Webview_Disclaimer");
						init.SetKeyValue("url", SB_Utils.GetNodeValueFromConfigXML("config/links/link", "moreinfo_disclaimer", "id"));
						init.SetKeyValue("url_offline", SB_Utils.GetNodeValueFromConfigXML("config/links/link", "moreinfo_disclaimer_offline", "id"));
						LoadScene("WebViewGeneric", init);
						break;
				}
				
				if(URL != string.Empty)
				{
					OpenExternalLink(URL);
				}
			}
		}
		
		protected void DoContactUs()
		{
			string mailTo 	= SB_Utils.GetNodeValueFromConfigXML("config/links/link", "moreinfo_contact_us_email", "id");
			// Subject and body are passed through SB_Utils.EscapeString with '+' and '%20' before
			// being appended to the mailto query, because they become part of a URL.
			string subject 	= SB_Utils.EscapeString(SB_Utils.GetNodeValueFromConfigXML("config/copy/more_info/text", "contact_us_title", "id"), "+", "%20");
			string body		= SB_Utils.EscapeString(SB_Utils.GetNodeValueFromConfigXML("config/copy/more_info/text", "contact_us_body", "id"), "+", "%20");
			
			print("DoContactUs() mailto:" + mailTo + "?subject=" + subject + "&body=" + body);
			// Application.OpenURL hands the mailto link to the platform, which opens a mail app
			// with the address, subject and body filled in.
			Application.OpenURL("mailto:" + mailTo + "?subject=" + subject + "&body=" + body);
		}
		
		protected override void OnDestroy()
		{
			if(_titleText)
			{
				// Destroy on a component removes only that component, not its GameObject, and the
				// reference is then cleared.
				Destroy(_titleText);
				_titleText = null;
			}
			if(_termsBtn)
			{
				Destroy(_termsBtn);
				_termsBtn = null;
			}
			if(_privacyBtn)
			{
				Destroy(_privacyBtn);
				_privacyBtn = null;
			}
			if(_contactBtn)
			{
				Destroy(_contactBtn);
				_contactBtn = null;
			}
			if(_disclaimerBtn)
			{
				Destroy(_disclaimerBtn);
				_disclaimerBtn = null;
			}
			
			
			base.OnDestroy();
		}
	}
}
