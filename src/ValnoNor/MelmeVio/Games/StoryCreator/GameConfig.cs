/*
 * Holds static settings for the story creator that are shared across the process. Mutable statics
 * carry the scene config object, a play counter, the editor settings and the asset menu data.
 * Constants give the help prefab path and the game id.
 */
using ValnoNor.Data;
using ValnoNor.UI.SwipeMenu;
using ValnoNor.Utils;
using ValnoNor.CALVOZO;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace ValnoNor.MelmeVio.Games.StoryCreator
{
    public class GameConfig
    {
        public static KeyValueObject USER_SCENE_CONFIG_OBJECT = null;
        public static int NUMBER_OF_PLAYS = 0;



        public const string HELP_POPUP_RESOURCE_NAME = "Games/HairBadge/HairBadge_GameHelp_Prefab";
        public const int GAME_ID = 1;

        /// <summary>
        /// The item classes read StoryID from this object to build image paths.
        /// </summary>
        public static StoryCreatorEditorSettings STORY_EDITOR_SETTINGS = new StoryCreatorEditorSettings();
        public static KeyValueObject ASSET_MENU_KV = null;
       
    }
}
