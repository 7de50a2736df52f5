// Stand-in for UniWebView's UniWebViewMessage (a message a web page sends to the app by opening a
// "uniwebview://path?key=value&..." URL): it parses the path and the arguments from the raw URL.
using System;
using System.Collections.Generic;

/// <summary>
/// A message from the page: "uniwebview://exitlink?url=..." gives path "exitlink" and args {"url": ...}.
/// </summary>
public struct UniWebViewMessage
{
	private string _rawMessage;
	private string _path;
	private Dictionary<string, string> _args;

	public UniWebViewMessage(string rawMessage)
	{
		_rawMessage = rawMessage;
		_args = new Dictionary<string, string>();

		string rest = rawMessage;
		int schemeEnd = rest.IndexOf("://");
		if (schemeEnd >= 0)
		{
			rest = rest.Substring(schemeEnd + 3);
		}

		string query = string.Empty;
		int queryStart = rest.IndexOf('?');
		if (queryStart >= 0)
		{
			query = rest.Substring(queryStart + 1);
			rest = rest.Substring(0, queryStart);
		}
		_path = Uri.UnescapeDataString(rest);

		foreach (string pair in query.Split(new char[] { '&' }, StringSplitOptions.RemoveEmptyEntries))
		{
			int equals = pair.IndexOf('=');
			string key = equals >= 0 ? pair.Substring(0, equals) : pair;
			string value = equals >= 0 ? pair.Substring(equals + 1) : string.Empty;
			_args[Uri.UnescapeDataString(key)] = Uri.UnescapeDataString(value);
		}
	}

	/// <summary>
	/// The URL as the page sent it.
	/// </summary>
	public string rawMessage
	{
		get { return _rawMessage; }
	}

	public string path
	{
		get { return _path; }
	}

	public Dictionary<string, string> args
	{
		get { return _args; }
	}
}
