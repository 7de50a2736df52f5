/*
 * Holds two startup flags, both true by default, and formats them as text.
 */
namespace ValnoNor.Games.Common.VO
{
	public class GameStartupConfigVO
	{
		public bool hasIntro = true;
		public bool hasDifficultySelect = true;

		public GameStartupConfigVO()
		{
		}

		public override string ToString ()
		{
			return "hasIntro: " + hasIntro + ", hasDifficultySelect: " + hasDifficultySelect;
		}
	}
}
