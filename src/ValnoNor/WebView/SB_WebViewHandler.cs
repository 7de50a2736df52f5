/*
 * Shows a promo page in a UniWebView. It loads a bundled offline page by default, or an online URL
 * tagged with platform and locale when the network is reachable. Before loading, it clears the
 * view's cache and cookies at most once per day, tracked by an expiry date kept in PlayerPrefs.
 * Messages from the page either show the view or route exit links to OnExitLinkDelegate
 * subscribers, falling back to the system browser plus an analytics event. Handlers are attached
 * after Load, and detached on a failed load or on destroy, where the view is also hidden and
 * destroyed.
 */
using System;
using System.Globalization;
using ValnoNor.Utils;
using ValnoNor.Appstore;

using UnityEngine;
using System.Collections;

namespace ValnoNor.WebView
{
	public class SB_WebViewHandler : MonoBehaviour
	{
		/// <summary>
		/// PlayerPrefs key holding the date after which the next cache and cookie clear is due.
		/// </summary>
		private const string WEBVEW_EXPIRY_KEY = "WebviewExpiryDate";

		public delegate void ExitLinkDelegate(string url);
		/// <summary>
		/// When any handler is attached, exit links go to it instead of Application.OpenURL and no
		/// analytics event is logged.
		/// </summary>
		public event ExitLinkDelegate OnExitLinkDelegate;
		private UniWebView _webView;
		
		void Start()
		{
			_webView = GetComponent<UniWebView>();
			_webView.SetTransparentBackground(true);
			_webView.Show();

			// Runs before Load, so a due cache clear happens before the page is fetched.
			CacheClearCheck();

			string url = SB_Utils.GetNodeValueFromConfigXML("config/links/link", "parents_promo_webview", "id");
			string offlineSubURL = SB_Utils.GetNodeValueFromConfigXML("config/links/link", "parents_promo_webview_offline", "id");
			
			_webView.url = "file:///android_asset/"+offlineSubURL;
			
			if (Application.internetReachability != NetworkReachability.NotReachable)
			{
				// Example: a platform value of 2 turns url into url?pl=2&loc= followed by the
				// locale id.
				url = url+"?pl="+(int)SB_Globals.PLATFORM_ID+"&loc="+SB_Globals.LOCALE_ID;
				_webView.url = url;
			}
			
			Debug.LogWarning("[SB_WebViewHandler] url: "+url);
			_webView.Load();
				
			AddDelegates();
		}
		
		public UniWebView WebView
		{
			get{
				return _webView;
			}
		}
		
		private void AddDelegates()
		{
			_webView.OnReceivedMessage += OnReceivedMessage;
			_webView.OnLoadComplete += OnLoadComplete;
			_webView.OnWebViewShouldClose += OnWebViewShouldClose;
		}
		
		private void RemoveDelegates()
		{
			_webView.OnReceivedMessage -= OnReceivedMessage;
			_webView.OnLoadComplete -= OnLoadComplete;
			_webView.OnWebViewShouldClose -= OnWebViewShouldClose;
		}

		private void CacheClearCheck()
		{
			string expiryDateStr = PlayerPrefs.GetString(WEBVEW_EXPIRY_KEY);

			DateTime nowDate = DateTime.Now;
			// Defaulting to yesterday makes a missing key count as expired, so the first run
			// always clears.
			DateTime expiryDate = nowDate.AddDays(-1);
			if (expiryDateStr.Length > 0) {
				// The date is written and read in the invariant culture. A date that doesn't read
				// counts as expired.
				DateTime.TryParse(expiryDateStr, CultureInfo.InvariantCulture, DateTimeStyles.None, out expiryDate);
			}

			if (nowDate > expiryDate) {
				Debug.LogError("CacheClearCheck() Expired!");
				_webView.CleanCache();
				_webView.CleanCookie(null);
				
				// updates new expiry date
				expiryDate = nowDate.AddDays(1);
				Debug.LogError("CacheClearCheck() Setting new expiry date: "+expiryDate.ToString());
				// Written in the invariant culture to match the TryParse above; the next clear
				// falls due one day from now.
				PlayerPrefs.SetString(WEBVEW_EXPIRY_KEY, expiryDate.ToString(CultureInfo.InvariantCulture));
			}
		}
		
		void OnLoadComplete(UniWebView webView, bool success, string errorMessage) {
			Debug.Log("OnLoadComplete "+success);
			if (!success) {
				Debug.Log("Something wrong in webview loading: " + errorMessage);
				// Detaching on failure means later page messages, load results and close requests
				// are no longer handled here.
				RemoveDelegates();
			}
		}
		
		protected virtual IEnumerator WaitThenShow()
		{
			yield return new WaitForSeconds(1);
			_webView.Show();
		}
		
		void OnReceivedMessage(UniWebView webView, UniWebViewMessage message) {
			Debug.Log(message.rawMessage);
			
			// The page sends loadcomplete once it is ready, and only then is the view shown.
			if (string.Equals(message.path, "loadcomplete"))
			{
				webView.Show();
			}
			else if (string.Equals(message.path, "exitlink"))
			{
				string url = message.args["url"];
				Debug.Log("Opening exit link url: "+url);
				string androidLink = string.Empty;
				string amazonLink = string.Empty;
				string amazonPackageName = string.Empty;
				
				if (androidLink.Length > 0 && amazonLink.Length > 0) {
					LogSceneEvent("OpenLink_NativeAppstore_"+amazonLink);
					
					//Amazon link
					AppstoreGameDataVO linkVO = new AppstoreGameDataVO(int.Parse(androidLink), amazonLink, amazonPackageName);
					
					//Call generic function to handle the loading of the appstore
					AppstoreHandler.instance.openAppInStore(linkVO);
				}
				else {
					if (OnExitLinkDelegate != null) {
						OnExitLinkDelegate(url);
					}
					else {
						LogSceneEvent("OpenLink_"+url);
						Application.OpenURL(url);
					}
				}
			}
		}

		/// <summary>
		/// Virtual so subclasses can change the prefix used for every logged event; it defaults to
		/// the loaded scene name.
		/// </summary>
		public virtual string GetSceneTrackingName ( ) {
			return Application.loadedLevelName;
		}
		
		public virtual void LogSceneEvent ( string eventName ) {
			// Example: in scene Menu, event OpenLink_x is logged as Menu_OpenLink_x.
			SB_Flurry.logEvent ( GetSceneTrackingName() + "_" + eventName );
		}
		
		bool OnWebViewShouldClose(UniWebView webView) {
			// Returning true always lets the web view close when it asks to.
			return true;
		}
		
		void OnDestroy()
		{
			// Handlers are removed before the view is hidden and destroyed, and subscribers are
			// cleared so no callbacks outlive this component.
			RemoveDelegates();
			
			_webView.Hide();
			_webView.Destroy();
			
			Destroy(_webView);
			_webView = null;
			
			OnExitLinkDelegate = null;
		}
	}
}
