using UnityEngine;

namespace ValnoNor.Base
{
	/// <summary>
	/// Base of the app's scripts: a virtual Start and log helpers that tag each line with the class
	/// name. With _debugEnabled off, log and warn are silent; errors always show.
	/// </summary>
	public class SB_Base : MonoBehaviour
	{
		protected bool _debugEnabled = true;

		protected virtual void Start()
		{
		}

		protected void log(string msg)
		{
			if (_debugEnabled) Debug.Log("[" + GetType().Name + "] " + msg);
		}

		protected void warn(string msg)
		{
			if (_debugEnabled) Debug.LogWarning("[" + GetType().Name + "] " + msg);
		}

		protected void error(string msg)
		{
			Debug.LogError("[" + GetType().Name + "] " + msg);
		}
	}
}
