namespace ValnoNor.User
{
	/// <summary>
	/// A profile's record of one game: whether and how often it was played, for how long, and the skill level reached.
	/// </summary>
	public class GameDataVO
	{
		public int id;
		public bool hasBeenPlayed;
		public int numberOfPlays;
		public int sessionSecsPlayed;
		public int totalSecsPlayed;
		public int skillLevel;
		public bool unlockRequired;
	}
}
