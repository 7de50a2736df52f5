// Stand-in for the Pushwoosh push notification plug-in: there is no push service here; it holds the app badge number
// and logs each change.
using UnityEngine;

/// <summary>
/// Push notifications.
/// </summary>
public class Pushwoosh
{
	private static Pushwoosh _instance;

	private int _badgeNumber;

	public static Pushwoosh Instance
	{
		get
		{
			if (_instance == null)
			{
				_instance = new Pushwoosh();
			}
			return _instance;
		}
	}

	/// <summary>
	/// Sets the number shown on the app icon.
	/// </summary>
	public void SetBadgeNumber(int number)
	{
		_badgeNumber = number;
		Debug.Log("[Pushwoosh] SetBadgeNumber " + number);
	}
}
