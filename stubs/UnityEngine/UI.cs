// Stands in for the engine's UI (uGUI): Graphic, Image, Text, ScrollRect and their UIBehaviour base.
// Plain stand-ins: they hold their values; nothing is laid out or drawn, a text's height is estimated.
using System;

namespace UnityEngine.EventSystems
{
	/// <summary>Base of the UI components.</summary>
	public abstract class UIBehaviour : MonoBehaviour
	{
	}
}

namespace UnityEngine.UI
{
	using UnityEngine.EventSystems;

	/// <summary>A UI element that is drawn with a colour inside its RectTransform.</summary>
	public abstract class Graphic : UIBehaviour
	{
		public Color color { get; set; } = Color.white;

		public RectTransform rectTransform
		{
			get { return (RectTransform)transform; }
		}
	}

	public abstract class MaskableGraphic : Graphic
	{
	}

	/// <summary>Shows a sprite.</summary>
	public class Image : MaskableGraphic
	{
		public Sprite sprite { get; set; }
	}

	/// <summary>Shows a text.</summary>
	public class Text : MaskableGraphic
	{
		/// <summary>Average glyph width as a share of the font size, for the height estimate.</summary>
		private const float GLYPH_WIDTH = 0.5f;

		public string text { get; set; } = "";

		public int fontSize { get; set; } = 14;

		public int resizeTextMinSize { get; set; } = 10;

		public int resizeTextMaxSize { get; set; } = 40;

		/// <summary>
		/// Estimated height of the whole text: one line of fontSize per line, where each line wraps at
		/// the rect's width (glyphs half the font size wide); no wrapping when the rect has no width.
		/// </summary>
		public float preferredHeight
		{
			get
			{
				if (string.IsNullOrEmpty(text))
					return 0;
				float width = rectTransform.rect.width;
				int lineCount = 0;
				foreach (string line in text.Split('\n'))
				{
					float lineWidth = line.Length * fontSize * GLYPH_WIDTH;
					lineCount += width > 0 ? Math.Max(1, (int)Math.Ceiling(lineWidth / width)) : 1;
				}
				return lineCount * fontSize;
			}
		}
	}

	/// <summary>A scrolling view; holds its scroll position (1 is the top).</summary>
	public class ScrollRect : UIBehaviour
	{
		public float verticalNormalizedPosition { get; set; } = 1;
	}
}
