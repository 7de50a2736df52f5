using UnityEngine;
using UnityEngine.UI;

namespace ValnoNor.Utils
{
	/// <summary>
	/// A text field of several lines: the Text on its object or below it, wrapped within the text's
	/// rect. scale is the size the field is shown at; the text's font sizes follow it.
	/// </summary>
	public class SB_TextFieldMultiline : MonoBehaviour
	{
		private float _scale = 1f;

		public float scale
		{
			get { return _scale; }
			set
			{
				Text text = GetComponentInChildren<Text>();
				text.fontSize = (int)Mathf.Round(text.fontSize / _scale * value);
				text.resizeTextMinSize = (int)Mathf.Round(text.resizeTextMinSize / _scale * value);
				text.resizeTextMaxSize = (int)Mathf.Round(text.resizeTextMaxSize / _scale * value);
				_scale = value;
			}
		}
	}
}
