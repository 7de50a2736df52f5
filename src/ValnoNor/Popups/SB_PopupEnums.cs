namespace ValnoNor.Popups
{
	/// <summary>
	/// Popup enums.
	/// </summary>
	public class SB_PopupEnums
	{
		/// <summary>
		/// Popup positions. BOTTOM_MID is where the game help popups sit, and its value is passed
		/// as their popup type, so it equals SB_Popup.HELP.
		/// </summary>
		public enum Position
		{
			BOTTOM_MID = SB_Popup.HELP
		}
	}
}
