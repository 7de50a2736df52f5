using ValnoNor.Popups;

namespace ValnoNor.Utils
{
	/// <summary>
	/// Names for the looks that popups are laid out with.
	/// </summary>
	public class LayoutManager
	{
		/// <summary>
		/// A look, given as the popup type of the popup that shows it.
		/// </summary>
		public static class SB_LookType
		{
			public const int HELP = SB_Popup.HELP;
		}
	}
}
