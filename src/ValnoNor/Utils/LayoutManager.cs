using ValnoNor.Popups;

namespace ValnoNor.Utils
{
	/// <summary>
	/// The looks a scene's views are laid out in.
	/// </summary>
	public class LayoutManager
	{
		/// <summary>
		/// Look types, given as popup types.
		/// </summary>
		public static class SB_LookType
		{
			public const int HELP = SB_Popup.HELP;
		}
	}
}
