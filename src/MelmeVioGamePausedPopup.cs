/*
 * Pause popup whose title, after the base setup, is replaced by copy read from the
 * game_paused_popup config node, with the second text left empty.
 */
using UnityEngine;
using ValnoNor.Controls;
using ValnoNor.Popups;
using ValnoNor.Utils;
using ValnoNor.Base;

public class MelmeVioGamePausedPopup : SB_GamePausedPopup
{
	public MelmeVioGamePausedPopup() : base()
	{
	}
	
	#region INIT METHODS
	protected override void Init()
	{
		base.Init();

		string title = SB_Utils.GetNodeValueFromConfigXML("config/copy/game_paused_popup/text", "title", "id");
		
		SetText(title, string.Empty);
	}

	#endregion
	
}
