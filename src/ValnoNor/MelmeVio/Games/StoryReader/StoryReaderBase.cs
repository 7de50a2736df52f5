/*
 * Base scene for story reader games: reads this game's config node by GAME_ID before base startup,
 * then shows the back and pause buttons.
 */
using System.Collections.Generic;
using UnityEngine;
using ValnoNor.Scenes;

namespace ValnoNor.MelmeVio.Games.StoryReader
{
	public class StoryReaderBase : SB_GameScene
	{
		public StoryReaderBase(){

		}
		
		protected override void Start() {
			_gameXML 				= SB_Globals.CONFIG_XML.GetNode("config/games/game", "id", GameConfig.GAME_ID.ToString());

			base.Start();

			_uiControls.ShowButtons (new List<string> { "ui_back_btn", "ui_pause_btn" });
		}

	}
}
