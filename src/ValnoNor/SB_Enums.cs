namespace ValnoNor
{
	/// <summary>
	/// Shared enumerations.
	/// </summary>
	public class SB_Enums
	{
		/// <summary>
		/// Game ids, as in the config's config/games/game id attribute.
		/// </summary>
		public enum GAME_ID
		{
			MONSTER_MAKER = 2
		}
	}
}
