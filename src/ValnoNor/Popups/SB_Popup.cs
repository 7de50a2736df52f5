namespace ValnoNor.Popups
{
	/// <summary>
	/// Popup constants: the help popup type and the popup manager's event names (the same strings
	/// as SB_PopupManager.POPUP_STARTED and POPUP_CLOSED).
	/// </summary>
	public static class SB_Popup
	{
		public const int HELP = 4;

		// events
		public const string popupStarted = "popupStarted";
		public const string popupClosed = "popupClosed";
	}
}
