namespace ValnoNor.Popups
{
	/// <summary>
	/// Named popup types, cast to int for ShowPopup. GATING is the parents' gate, type 0. APP_UPDATE
	/// is kept clear of the numbered types in use (0 to 4, 6 to 8).
	/// </summary>
	public enum PopupTypes
	{
		GATING = 0,
		APP_UPDATE = 9
	}
}
