// Stand-in for the UniWebView plug-in (a native web view over the game). There is no browser and no network here: a
// file:// page that exists loads and reports success, anything else reports failure with an error. Pages under
// file:///android_asset/ (the app's bundled assets) are read from Application.streamingAssetsPath; a URL without a
// scheme is a page of the web-server stand-in, a folder beside the app (stubs/WebServer).
// The native side's callbacks (LoadComplete, ReceivedMessage, WebViewDone) are messages on this component, as in the plug-in.
using System.IO;
using UnityEngine;

/// <summary>
/// A web view showing the page at url.
/// </summary>
public class UniWebView : MonoBehaviour
{
	private const string FILE_SCHEME = "file://";
	private const string ANDROID_ASSET = "/android_asset/";

	public delegate void LoadCompleteDelegate(UniWebView webView, bool success, string errorMessage);
	public delegate void ReceivedMessageDelegate(UniWebView webView, UniWebViewMessage message);
	public delegate bool WebViewShouldCloseDelegate(UniWebView webView);

	/// <summary>
	/// Raised once a Load has finished; errorMessage is empty on success.
	/// </summary>
	public event LoadCompleteDelegate OnLoadComplete;

	/// <summary>
	/// Raised when the page opens a "uniwebview://" URL.
	/// </summary>
	public event ReceivedMessageDelegate OnReceivedMessage;

	/// <summary>
	/// Raised when the user closes the view (back button); answering true lets the view destroy itself.
	/// </summary>
	public event WebViewShouldCloseDelegate OnWebViewShouldClose;

	/// <summary>
	/// The page that Load opens.
	/// </summary>
	public string url;

	private bool _loadPending;
	private bool _shown;
	private bool _transparentBackground;

	/// <summary>
	/// Starts loading url. The result is reported on the next frame, as the native view reports it later.
	/// </summary>
	public void Load()
	{
		_loadPending = true;
	}

	public void Show()
	{
		_shown = true;
		Debug.Log("[UniWebView] Show " + url);
	}

	public void Hide()
	{
		_shown = false;
		Debug.Log("[UniWebView] Hide " + url);
	}

	public void CleanCache()
	{
		Debug.Log("[UniWebView] CleanCache");
	}

	/// <summary>
	/// Clears the cookie named key, or all cookies when key is null.
	/// </summary>
	public void CleanCookie(string key = null)
	{
		Debug.Log("[UniWebView] CleanCookie " + (key == null ? "(all)" : key));
	}

	public void SetTransparentBackground(bool transparent = true)
	{
		_transparentBackground = transparent;
	}

	/// <summary>
	/// Removes the native view: it is hidden and a pending load is dropped.
	/// </summary>
	public void Destroy()
	{
		_loadPending = false;
		_shown = false;
		Debug.Log("[UniWebView] Destroy " + url);
	}

	private void Update()
	{
		if (!_loadPending)
		{
			return;
		}
		_loadPending = false;

		string filePath = GetLocalPath(url);
		if (filePath == null)
		{
			LoadComplete("No network here, cannot load " + url);
		}
		else if (!File.Exists(filePath))
		{
			LoadComplete("File not found: " + url);
		}
		else
		{
			LoadComplete(string.Empty);
		}
	}

	/// <summary>
	/// The file a file:// URL, or a web-server stand-in's page, names, without its query or fragment; null for any other URL.
	/// </summary>
	private static string GetLocalPath(string pageUrl)
	{
		if (pageUrl == null || (!pageUrl.StartsWith(FILE_SCHEME) && pageUrl.Contains("://")))
		{
			return null;
		}
		string filePath = pageUrl.StartsWith(FILE_SCHEME) ? pageUrl.Substring(FILE_SCHEME.Length) : Path.Combine(Application.dataPath, pageUrl);
		int end = filePath.IndexOfAny(new char[] { '?', '#' });
		if (end >= 0)
		{
			filePath = filePath.Substring(0, end);
		}
		filePath = System.Uri.UnescapeDataString(filePath);
		if (filePath.StartsWith(ANDROID_ASSET))
		{
			filePath = Path.Combine(Application.streamingAssetsPath, filePath.Substring(ANDROID_ASSET.Length));
		}
		return filePath;
	}

	/// <summary>
	/// Native callback: a load has finished; an empty message means success.
	/// </summary>
	private void LoadComplete(string message)
	{
		bool success = string.IsNullOrEmpty(message);
		Debug.Log("[UniWebView] Load " + url + (success ? " succeeded" : " failed: " + message));
		if (OnLoadComplete != null)
		{
			OnLoadComplete(this, success, message);
		}
	}

	/// <summary>
	/// Native callback: the page opened a "uniwebview://" URL.
	/// </summary>
	private void ReceivedMessage(string rawMessage)
	{
		if (OnReceivedMessage != null)
		{
			OnReceivedMessage(this, new UniWebViewMessage(rawMessage));
		}
	}

	/// <summary>
	/// Native callback: the user closed the view. Unless a handler answers false, the view hides and destroys itself.
	/// </summary>
	private void WebViewDone(string message)
	{
		bool destroy = true;
		if (OnWebViewShouldClose != null)
		{
			destroy = OnWebViewShouldClose(this);
		}
		if (destroy)
		{
			Hide();
			Destroy(this);
		}
	}
}
