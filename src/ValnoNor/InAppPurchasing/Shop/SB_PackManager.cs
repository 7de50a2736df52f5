namespace ValnoNor.InAppPurchasing.Shop
{
	/// <summary>
	/// The content packs the app knows of: those that config/packs lists.
	/// </summary>
	public class SB_PackManager
	{
		//////////////// VARIABLES ////////////////
		private static SB_PackManager _instance;

		public static SB_PackManager instance
		{
			get
			{
				if (_instance == null) _instance = new SB_PackManager();
				return _instance;
			}
		}

		//////////////// PUBLIC METHODS ////////////////
		public int PackItemCount()
		{
			return SB_Globals.CONFIG_XML.GetNodeList("config/packs/pack").Count;
		}
	}
}
