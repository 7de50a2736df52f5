namespace ValnoNor.Utils
{
	/// <summary>
	/// The keys of the in-app keyboard (SB_Keyboard). Each key is an SB_Button under the keyboard named "key_" and the
	/// key's name: a character key is named after its character ("key_A"), the others "key_space", "key_delete" and
	/// "key_done". A key reports its code: a character key the character's code, the others the codes below.
	/// </summary>
	public static class SB_Keyboard_Keys
	{
		//////////////// CONSTS ////////////////
		public const string KEY_PREFIX = "key_";

		// keys that type no character
		public const int DONE = 1;
		public const int DELETE = 2;
		public const int SPACE = ' ';

		public const string DONE_KEY = "done";
		public const string DELETE_KEY = "delete";
		public const string SPACE_KEY = "space";

		/// <summary>
		/// The character keys, row by row.
		/// </summary>
		public static readonly string[] ROWS = new string[] { "1234567890", "QWERTYUIOP", "ASDFGHJKL", "ZXCVBNM,.!?" };

		/// <summary>
		/// The code of the key button named buttonName; 0 for a button that is not a key.
		/// </summary>
		public static int GetKeyCode(string buttonName)
		{
			if (!buttonName.StartsWith(KEY_PREFIX))
			{
				return 0;
			}

			string key = buttonName.Substring(KEY_PREFIX.Length);
			switch (key)
			{
				case DONE_KEY:
					return DONE;
				case DELETE_KEY:
					return DELETE;
				case SPACE_KEY:
					return SPACE;
			}
			return key.Length == 1 ? key[0] : 0;
		}
	}
}
