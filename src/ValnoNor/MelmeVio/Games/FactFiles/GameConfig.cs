/*
 * Config keys for the fact file asset and page, plus static handoff slots that carry each scene's
 * config across a trip away and back.
 */
using ValnoNor.Data;

namespace ValnoNor.MelmeVio.Games.FactFiles
{
	public class GameConfig
	{
		public const string HELP_POPUP_RESOURCE_NAME = "Games/HairBadge/HairBadge_GameHelp_Prefab";
		public const int GAME_ID = 0;
		public const string FACT_FILE = "factFile";
		public const string FACT_FILE_PAGE = "factFilePage";

		public static int NUMBER_OF_PLAYS = 0;
		public static KeyValueObject FACT_FILE_MENU_KV;
		public static KeyValueObject FACT_FILE_VIEW_KV;
	}
}
