namespace ValnoNor.Utils
{
	/// <summary>
	/// Settings of the in-app keyboard (SB_Keyboard).
	/// </summary>
	public class SB_KeyboardStyleConfig
	{
		/// <summary>
		/// The most characters the keyboard's string holds; keys that would type more are ignored.
		/// </summary>
		public int maxLength = 20;

		public SB_KeyboardStyleConfig()
		{
		}
	}
}
