/*
 * Keeps its GameObject alive across scene loads and offers HandleIncoming on it as a public entry
 * point that takes a string.
 */
using UnityEngine;
using ValnoNor.Utils;

namespace ValnoNor.PluginListener
{
	public class PluginListener : MonoBehaviour
	{
		private static SB_TextField _debug;

		private void Awake(){
			DontDestroyOnLoad(transform.gameObject);
		}

		// Use this for initialization
		void Start () 
		{

		}

		public void HandleIncoming(string str) 
		{

		}
	}
}
