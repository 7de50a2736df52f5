/*
 * Shared constants and static state for the monster maker scenes: the keys passed between the menu
 * and game scenes, GAME_ID 2 for the config lookup, and static fields that outlive any single
 * scene.
 */
using System.Xml;
using ValnoNor.Data;

namespace ValnoNor.MelmeVio.Games.MonsterMaker
{
	public class GameConfig
	{
		public const string HELP_POPUP_RESOURCE_NAME = "Games/HairBadge/HairBadge_GameHelp_Prefab";
		public const int GAME_ID = 2;

		public const string MONSTER_MAKER_PART = "MonsterMakerPart";
		public const string MONSTER_MAKER_PAGE = "MonsterMakerPage";
		public const string MONSTER_MAKER_NEW_CREATION = "MonsterMaker_NewCreation";

		public static string MONSTER_CREATION_ID = string.Empty;
		
		// USER SCENE SO OTHER SCENES DONT HAVE TO KNOW ABOUT THINGS
		public static KeyValueObject USER_SCENE_CONFIG_OBJECT;
	
		public static int NUMBER_OF_PLAYS = 0;

		public static XmlDocument MonsterXML;
		
	}
}
