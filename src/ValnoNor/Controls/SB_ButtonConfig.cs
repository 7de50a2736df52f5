namespace ValnoNor.Controls
{
	/// <summary>
	/// Names of the shared UI frame buttons.
	/// </summary>
	public static class SB_ButtonConfig
	{
		public const string UI_BACK_BTN = "ui_back_btn";
		public const string UI_PAUSE_BTN = "ui_pause_btn";
	}
}
