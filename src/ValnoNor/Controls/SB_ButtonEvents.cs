namespace ValnoNor.Controls
{
	/// <summary>
	/// Button event type, the same value as SB_Button.BUTTON_UP.
	/// </summary>
	public static class SB_ButtonEvents
	{
		public const string BUTTON_MOUSEUP = SB_Button.BUTTON_UP;
	}
}
