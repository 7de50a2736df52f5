/*
 * Scene that shows a UniWebView page chosen by the previous scene. Start reads name, url and
 * url_offline from SB_BaseScene.SCENE_CONFIG_OBJECT and adds platform and locale parameters. It
 * then finds the tagged web view, clears its cache at most once a day, and loads the online URL
 * when the network is reachable, or else a bundled Android asset page, before subscribing to the
 * view's events. A close message or close request loads the previous scene from SB_SceneHistory,
 * and an exitlink message opens its url outside the app.
 */
using UnityEngine;
using System.Globalization;
using ValnoNor.Appstore;
using ValnoNor.Base;
using ValnoNor.History;
using ValnoNor.Utils;

namespace ValnoNor.Scenes
{
	public class SB_WebViewGenericScene:SB_BaseScene
	{
		private const string WEBVEW_EXPIRY_KEY = "WebviewExpiryDate";
		
		private UniWebView _webView;
		private string _url;
		private string _offlineUrl 		= string.Empty;
		private string _sceneName		= string.Empty;
		
		
		public SB_WebViewGenericScene():base()
		{
			
		}
		
		protected virtual void Awake()
		{
			// Turns on the bottom bar only when the scene has one, since Find returns null
			// otherwise.
			if(transform.Find("bottom_black_bar") != null)
			{
				transform.Find("bottom_black_bar").gameObject.SetActive(true);
			}
		}
		
		protected override void Start ()
		{	
			if(SB_BaseScene.SCENE_CONFIG_OBJECT != null)
			{
				if(SB_BaseScene.SCENE_CONFIG_OBJECT.GetValue("name") != null)
				{
					log("1) _sceneName: " + _sceneName);
					_sceneName = (string)SB_BaseScene.SCENE_CONFIG_OBJECT.GetValue("name");
				}
				else
				{
					log("2) _sceneName: " + _sceneName);
					_sceneName = Application.loadedLevelName;
				}
				log("3) _sceneName: " + _sceneName);
				
				if(SB_BaseScene.SCENE_CONFIG_OBJECT.GetValue("url") != null)
				{
					_url = (string)SB_BaseScene.SCENE_CONFIG_OBJECT.GetValue("url");
				}
				if(SB_BaseScene.SCENE_CONFIG_OBJECT.GetValue("url_offline") != null)
				{
					_offlineUrl = (string)SB_BaseScene.SCENE_CONFIG_OBJECT.GetValue("url_offline");
				}
				
				// For example, platform id 2 with LOCALE_ID en gives ?pl=2&loc=en, which is
				// appended to both URLs.
				string platformParam = string.Format("?pl={0}&loc={1}", (int)SB_Globals.PLATFORM_ID, SB_Globals.LOCALE_ID);
				
				_url += platformParam;
				_offlineUrl += platformParam;
			}
			
			base.Start();
			
			warn("url: " + _url);
			warn("url_offline: " + _offlineUrl);
			
			GameObject webViewObj = GameObject.FindGameObjectWithTag("WebView");
			
			_webView = webViewObj.GetComponent<UniWebView>();
			_webView.Show();
			
			CacheClearCheck();
			
			// The offline asset page is set first and replaced only when the network is reachable,
			// so one Load call covers both cases.
			_webView.url = "file:///android_asset/" + _offlineUrl;
			
			if(Application.internetReachability != NetworkReachability.NotReachable)
			{
				_webView.url = _url;
			}
			
			_webView.Load();
			
			AddWebViewDelegates();
		}
		
		public override string GetSceneTrackingName()
		{
			return _sceneName;
		}
		
		private void AddWebViewDelegates()
		{
			_webView.OnReceivedMessage 		+= OnReceivedMessage;
			_webView.OnLoadComplete 		+= OnLoadComplete;
			_webView.OnWebViewShouldClose 	+= OnWebViewShouldClose;
		}
		
		private void RemoveWebViewDelegates()
		{
			_webView.OnReceivedMessage 		-= OnReceivedMessage;
			_webView.OnLoadComplete 		-= OnLoadComplete;
			_webView.OnWebViewShouldClose 	-= OnWebViewShouldClose;
		}
		
		private void OnLoadComplete(UniWebView webView, bool success, string errorMessage)
		{
			if (!success) 
			{
				warn("Something wrong in webview loading: " + errorMessage);
				// After a failed load the handlers are removed, so later messages and close
				// requests from this view are ignored.
				RemoveWebViewDelegates();
				webView.Hide();
			}
			else
			{
				webView.Show();
			}
		}
		
		private void OnReceivedMessage(UniWebView webView, UniWebViewMessage message) 
		{
			warn("OnReceivedMessage()");
			Debug.Log(message.rawMessage);
			
			if (string.Equals(message.path, "close"))
			{
				webView.Hide();
				Destroy(webView);
				WebViewClosed();
			}
			else if(string.Equals(message.path, "exitlink"))
			{
				// The url argument is opened with Application.OpenURL, after
				// SB_Utils.ParseAmazonStoreLink on Amazon builds.
				string url = message.args["url"];
				
				string appstoreId 	= string.Empty;
				string appScheme 	= string.Empty;
				string timMoneyId 	= string.Empty;
				
				if(appstoreId.Length > 0 && appScheme.Length > 0)
				{
					LogSceneEvent("OpenLink_NativeAppstore_" + appScheme);
					AppstoreGameDataVO data = new AppstoreGameDataVO(int.Parse(appstoreId), appScheme, timMoneyId);
					AppstoreHandler.instance.openAppInStore(data);
				}
				else
				{
					if(SB_Globals.PLATFORM_ID == SB_BuildPlatforms.Amazon)
					{
						url = SB_Utils.ParseAmazonStoreLink(url);
					}
					
					LogSceneEvent("OpenLink_" + url);
					warn("Opening exit link url: " + url);
					Application.OpenURL(url);
				}
			}
		}
		
		private bool OnWebViewShouldClose(UniWebView webView) 
		{			
			WebViewClosed();
			
			// Returns false so the web view doesn't close itself; WebViewClosed navigates back
			// instead.
			return false;
		}
		
		private void WebViewClosed()
		{
			string prevSceneName = SB_SceneHistory.instance.GetPreviousItem(true);
			
			LoadScene(prevSceneName);
		}
		
		private void CacheClearCheck()
		{
			// GetString returns an empty string when the key is missing, which keeps the default
			// expiry of yesterday.
			string expiryStr = PlayerPrefs.GetString(WEBVEW_EXPIRY_KEY);
			
			Debug.LogError("CacheClearCheck() expiryStr: " + expiryStr);
			
			System.DateTime now = System.DateTime.Now;
			System.DateTime expiryDate = now.AddDays(-1);//default to yesterday to force expiry, the first time.
			
			if(expiryStr.Length > 0)
			{
				// Stored in the invariant culture. A date that doesn't read counts as expired.
				System.DateTime.TryParse(expiryStr, CultureInfo.InvariantCulture, DateTimeStyles.None, out expiryDate);
			}
			
			// For example, a check at 10:00 stores 10:00 the next day. A visit at 09:00 that day
			// keeps the cache, while one at 11:00 clears it and stores a new expiry.
			if(now > expiryDate)
			{
				Debug.LogError("CacheClearCheck() Expired!");
				_webView.CleanCache();
				_webView.CleanCookie();
				
				//set a new expiry date
				expiryDate = now.AddDays(1);
				Debug.LogError("CacheClearCheck() Setting new expiry date: " + expiryDate);
				// Written with the invariant culture so that TryParse above reads it back the same
				// way on any device locale.
				PlayerPrefs.SetString(WEBVEW_EXPIRY_KEY, expiryDate.ToString(CultureInfo.InvariantCulture));
			}
		}
		
		private void OnDestroy()
		{
			// Handlers come off before the UniWebView component is destroyed.
			RemoveWebViewDelegates();
			Destroy(_webView);
			_webView = null;
		}
	}
}
