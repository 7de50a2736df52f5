/*
 * Frees unused assets on wake, then loads SB_Globals.nextSceneName.
 */
using UnityEngine;

using ValnoNor;
using ValnoNor.Base;

public class SB_EmptyLoader : MonoBehaviour
{
	void Awake ()
	{
		Resources.UnloadUnusedAssets();
		Application.LoadLevel(SB_Globals.nextSceneName);
	}
}
