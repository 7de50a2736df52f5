/*
 * Keeps scene names as a navigation stack. The stack and the previous scene are held in static
 * fields, so every instance shares them; the instance property creates one lazily and keeps it
 * across scene loads. AddScene pushes a new name or rewinds to one already present. RemoveLastItem
 * and GetPreviousItem never drop the bottom entry on their own, and each successful add logs the
 * stack.
 */
using UnityEngine;
using System.Collections;
using ValnoNor.Utils;

namespace ValnoNor.History
{
	public class SB_SceneHistory : UnityEngine.Object
	{
		public SB_SceneHistory ()
		{
		}

		public static SB_SceneHistory instance {
			get {
				if (_instance == null) {
					_instance = new SB_SceneHistory ();
					UnityEngine.Object.DontDestroyOnLoad (_instance);
				}
				return _instance;
			}
		}

		public int Length {
			get {
				return _history.Count;
			}
		}

		public string PreviousScene {
			get {
				return _previousScene;
			}
			set {				
				_previousScene = value;
			}
		}

		static ArrayList _history = new ArrayList ();
		static string _previousScene = string.Empty;

		static SB_SceneHistory _instance = null;

		public void Reset ()
		{
			UnityEngine.Debug.LogError("---****---***---****---***---****---***---****---***");
			UnityEngine.Debug.LogError("RESET HISTORY");
			UnityEngine.Debug.LogError("---****---***---****---***---****---***---****---***");
			_history.Clear();
		}

		public bool AddScene (string sceneName)
		{
			// Adding the current scene again returns false and changes nothing. For example, with
			// A > B > C, AddScene("A") pops C and B to leave A, and returns true.
			if (Length == 0 || Length > 0 && sceneName != GetCurrentItem ()) {
				if (!ContainsScene (sceneName)) {
					_history.Add (sceneName);
				} else {
					while( GetCurrentItem() != sceneName )
					{
						RemoveLastItem();
					}
				}
				// The result is discarded; this call only logs the stack.
				ToString();
				return true;
			}
			return false;
		}

		public string RemoveLastItem ()
		{
			// Keeps the bottom entry and returns an empty string when one or no entries remain.
			if (Length > 1) {
				int lastItem = _history.Count - 1;
				string item = (string)_history [lastItem];
				_history.RemoveAt (lastItem);
				return item;
			}
			return string.Empty;
		}

		public bool ContainsScene (string sceneName)
		{
			foreach (string name in _history) {
				if (name == sceneName) {
					return true;
				}
			}
			return false;
		}


		/// <summary>
		/// With pop, both the current and the previous entries are removed. For example, with A
		/// &gt; B &gt; C, the call returns B and leaves A, so the caller adds B back when it loads
		/// B.
		/// </summary>
		public string GetPreviousItem (bool pop = false)
		{
			if (Length > 1) {
				int previousIndex = _history.Count - 2;
				string item = (string)_history [previousIndex];
				if (pop) {			
					_history.RemoveAt (_history.Count - 1);
					_history.RemoveAt (_history.Count - 1);
				}
				return item;
			}
			return string.Empty;
		}

		public string GetCurrentItem (bool pop = false)
		{
			// Returns an empty string when the history is empty.
			if (Length > 0) {
				int lastItem = _history.Count - 1;
				string item = (string)_history [lastItem];
				if (pop) {
					_history.RemoveAt (lastItem);
				}
				return item;
			}
			return string.Empty;
		}


		public string ToString ()
		{
			string historyToString = string.Empty;
			foreach (string item in _history) {
				historyToString += " > " + item;				
			}
			UnityEngine.Debug.LogWarning("------------------------------------------");
			UnityEngine.Debug.LogWarning("HISTORY: " + historyToString);
			UnityEngine.Debug.LogWarning("------------------------------------------");

			return historyToString;
		}

	}
}
