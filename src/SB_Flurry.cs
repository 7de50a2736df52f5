/*
 * Static wrappers that forward session and event calls to FlurryAndroid, and skip the call
 * whenever the device reports no network reachability. StartSession copies the tracking id from
 * the build options into FLURRY_API_KEY and opens the session, and endSession closes it. The
 * logEvent and endTimedEvent overloads that take parameters first write every key and value to the
 * console. A timed event started with isTimed true is closed by endTimedEvent with the same name.
 */
using UnityEngine;
using System.Collections.Generic;
using ValnoNor;

public class SB_Flurry : MonoBehaviour
{
	public static string FLURRY_API_KEY = string.Empty;

	/// <summary>
	/// Only network reachability is checked, so any WiFi or carrier connection counts. When the
	/// device is unreachable the call is dropped silently and nothing is queued.
	/// </summary>
	private static bool TrackingEnabled()
	{
		if (Application.internetReachability != NetworkReachability.NotReachable)
		{
			return true;
		}
		return false;
	}
	
	public static void StartSession()
	{
		if (!TrackingEnabled()) return;
		
		Debug.LogWarning("*****************************************");
		Debug.LogWarning("[SB_Flurry] StartSession()");
		Debug.LogWarning("*****************************************");
		
		// The key is read when the session starts, not when the class loads, so the build options
		// must be set before this call. FLURRY_API_KEY stays empty until then.
		FLURRY_API_KEY = SB_Globals.BUILD_OPTIONS.trackingId;
		FlurryAndroid.onStartSession(FLURRY_API_KEY, false, false);
	}
	
	public static void logEvent(string eventName, bool isTimed = false)
	{
		if (!TrackingEnabled()) return;

		Debug.LogWarning("*****************************************");
		Debug.LogError("*****************************************");
		Debug.LogWarning("*****************************************");
		Debug.LogWarning("[SB_Flurry] LogEvent " + eventName + ", isTimed: " + isTimed);
		Debug.LogWarning("*****************************************");
		Debug.LogError("*****************************************");
		Debug.LogWarning("*****************************************");
		
		FlurryAndroid.logEvent(eventName, isTimed);
	}
	
	/// <summary>
	/// parameters must not be null, because it is enumerated for logging before it is forwarded.
	/// </summary>
	public static void logEvent(string eventName, Dictionary<string, string> parameters, bool isTimed = false)
	{
		if (!TrackingEnabled()) return;

		Debug.LogWarning("*****************************************");
		Debug.LogWarning("[SB_Flurry] LogEvent (with params) " + eventName + ", isTimed: " + isTimed);
		
		// Each pair goes on its own tab-indented line as "key = value", so all parameters show in
		// one console entry.
		string prmsStr = string.Empty;
		foreach (KeyValuePair<string, string> pair in parameters)
			prmsStr += "\n\t\t" + pair.Key + " = " + pair.Value;
		
		Debug.LogWarning("[SB_Flurry] \t\tPARAMS: " + prmsStr);
		Debug.LogWarning("*****************************************");
		FlurryAndroid.logEvent(eventName, parameters, isTimed);
	}
	
	public static void endTimedEvent(string eventName)
	{
		if (!TrackingEnabled()) return;

		FlurryAndroid.endTimedEvent(eventName);
	}
	
	/// <summary>
	/// Closes a timed event and attaches final parameters. As in logEvent, parameters must not be
	/// null because it is enumerated for logging first.
	/// </summary>
	public static void endTimedEvent(string eventName, Dictionary<string, string> parameters)
	{
		if (!TrackingEnabled()) return;
		
		Debug.LogWarning("*****************************************");
		Debug.LogWarning("[SB_Flurry] endTimedEvent()");
		string prmsStr = string.Empty;
		foreach (KeyValuePair<string, string> pair in parameters)
			prmsStr += "\n\t\t" + pair.Key + " = " + pair.Value;
		
		Debug.LogWarning("[SB_Flurry] \t\tPARAMS: " + prmsStr);
		Debug.LogWarning("*****************************************");
		FlurryAndroid.endTimedEvent(eventName, parameters);
	}
	
	public static void endSession()
	{
		// If the network is down at this moment, the close call is never made.
		if (!TrackingEnabled()) return;

		FlurryAndroid.onEndSession();
	}
}
