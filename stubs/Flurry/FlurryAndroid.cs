// Stand-in for the Flurry Analytics Android plug-in (FlurryAndroid): nothing is sent; it holds the session and the
// open timed events, and logs one line per call.
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Flurry analytics calls.
/// </summary>
public static class FlurryAndroid
{
	private static string _apiKey;
	private static bool _sessionStarted;
	private static List<string> _timedEvents = new List<string>();

	public static void onStartSession(string apiKey, bool isEnabled, bool isTestMode)
	{
		_apiKey = apiKey;
		_sessionStarted = true;
		Debug.Log("[FlurryAndroid] onStartSession enabled: " + isEnabled + ", testMode: " + isTestMode);
	}

	public static void onEndSession()
	{
		_sessionStarted = false;
		Debug.Log("[FlurryAndroid] onEndSession");
	}

	public static void logEvent(string eventName, bool isTimed)
	{
		logEvent(eventName, null, isTimed);
	}

	public static void logEvent(string eventName, Dictionary<string, string> parameters, bool isTimed)
	{
		if (isTimed)
		{
			_timedEvents.Add(eventName);
		}
		Debug.Log("[FlurryAndroid] logEvent " + eventName + ParametersText(parameters) + (isTimed ? " (timed)" : string.Empty));
	}

	public static void endTimedEvent(string eventName)
	{
		endTimedEvent(eventName, null);
	}

	public static void endTimedEvent(string eventName, Dictionary<string, string> parameters)
	{
		_timedEvents.Remove(eventName);
		Debug.Log("[FlurryAndroid] endTimedEvent " + eventName + ParametersText(parameters));
	}

	/// <summary>
	/// " {key=value, ...}", or empty when there are no parameters.
	/// </summary>
	private static string ParametersText(Dictionary<string, string> parameters)
	{
		if (parameters == null || parameters.Count == 0)
		{
			return string.Empty;
		}
		List<string> pairs = new List<string>();
		foreach (KeyValuePair<string, string> pair in parameters)
		{
			pairs.Add(pair.Key + "=" + pair.Value);
		}
		return " {" + string.Join(", ", pairs.ToArray()) + "}";
	}
}
