using UnityEngine;

namespace ValnoNor.Utils
{
	/// <summary>
	/// A text field: it holds the text that its object shows.
	/// </summary>
	public class SB_TextField : MonoBehaviour
	{
		protected string _text = string.Empty;

		public string text
		{
			get { return _text; }
			set { _text = value; }
		}
	}
}
