/*
 * Holds the colouring game's constants: help popup prefab path, game id and two key strings. It
 * also holds a static play count and scene config.
 */
using ValnoNor.Data;

namespace ValnoNor.Games.Colouring
{
	// Create Game Variables
	public class GameConfig
	{
		public const string HELP_POPUP_RESOURCE_NAME = "Games/DrawingBadge/DrawingBadge_GameHelp_Prefab";
		public const int GAME_ID = 2; // Set Game ID
		public const string COLOURING_ID = "colourID";
		public const string COLOURING_PAGE = "colourPage";

		public static int NUMBER_OF_PLAYS;
		public static KeyValueObject USER_SCENE_CONFIG_OBJECT = null;
	}
}
