// Stand-in for the DynamicText plug-in (a text renderer component): nothing is drawn; it holds the text it is given.
using UnityEngine;

/// <summary>
/// A text on screen.
/// </summary>
public class DynamicText : MonoBehaviour
{
	private string _text = string.Empty;

	/// <summary>
	/// The text shown (read by the host's "show").
	/// </summary>
	public string text
	{
		get { return _text; }
	}

	public void SetText(string text)
	{
		_text = text;
	}
}
