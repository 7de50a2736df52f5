namespace ValnoNor.Controls
{
	/// <summary>
	/// Button event type, the same value as SB_Button.BUTTON_UP.
	/// </summary>
	public static class SB_ButtonEvent
	{
		public const string MOUSE_UP = SB_Button.BUTTON_UP;
	}
}
