namespace ValnoNor.Popups
{
	/// <summary>
	/// Pop-up data: the popup type, the prefab loaded from Resources, the title and message the popup
	/// shows, and any data the caller needs back when the popup reports an option (e.g. the scene a
	/// gate leads to).
	/// </summary>
	public class SB_PopupVO
	{
		//////////////// CONSTS ////////////////
		// Help popups are type 4, the same value as SB_Popup.HELP.
		public const int TYPE_GAME_HELP = SB_Popup.HELP;

		//////////////// VARIABLES ////////////////
		protected int _popupType;
		protected string _prefabName;
		protected string _title;
		protected string _message;
		protected object _data;

		//////////////// CONSTRUCTOR ////////////////
		public SB_PopupVO(int popupType, string prefabName, string title = "", string message = "", object data = null)
		{
			_popupType = popupType;
			_prefabName = prefabName;
			_title = title;
			_message = message;
			_data = data;
		}

		public int popupType
		{
			get { return _popupType; }
		}

		/// <summary>
		/// Resources path of the popup prefab.
		/// </summary>
		public string prefabName
		{
			get { return _prefabName; }
		}

		public string title
		{
			get { return _title; }
		}

		public string message
		{
			get { return _message; }
		}

		public object data
		{
			get { return _data; }
		}

		public override string ToString()
		{
			return "PopupType: " + popupType + ", PrefabName: " + prefabName + ", Title: " + title + ", Message: " + message + ", Data: " + data;
		}
	}
}
