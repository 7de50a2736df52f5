/*
 * Shared static settings for the story reader: a fixed game id and help popup resource, plus scene
 * config, play count and editor settings that any code can replace.
 */
namespace ValnoNor.MelmeVio.Games.StoryReader
{
	public class GameConfig
	{
		public const string		HELP_POPUP_RESOURCE_NAME				= "Games/HairBadge/HairBadge_GameHelp_Prefab";
		public const int		GAME_ID						= 4;
		public static ValnoNor.Data.KeyValueObject USER_SCENE_CONFIG_OBJECT  		= null;
		public static int		NUMBER_OF_PLAYS				= 0;
		public static StoryCreatorEditorSettings	STORY_READER_SETTINGS					= new StoryCreatorEditorSettings();

		public GameConfig ()
		{
		}
	}

}
