using UnityEngine;
using QuateVia;
using QuateVia.files;

/// <summary>
/// Handles setting text to text objects.
/// </summary>
public class TextRenderer
{
	#region fields & properties & events
	public static string defaultFont = "fonts/LiberationSans-Bold";

	/// <summary>
	/// One shared style is used for all measuring. Font and size are set again before each
	/// measurement.
	/// </summary>
	private static GUIStyle tempStyle = new GUIStyle();
	#endregion

	#region private methods

	/// <summary>
	/// A null or empty name uses defaultFont. A missing resource throws IOException.
	/// </summary>
	internal static Font GetFont(string font)
	{
		if (string.IsNullOrEmpty(font))
		{
			font = defaultFont;
		}
		Object tempObj = Resources.Load(font);
		if (tempObj == null) throw new System.IO.IOException("Font resource " + font + " not found");
		Font newFont = (Font)tempObj;
		return newFont;
	}

	#endregion

	#region constructors

	public TextRenderer()
	{

	}

	#endregion

	#region public methods

	internal static float GetFontSizeFit(string text, float maximumWidth, string font = null)
	{
		float textWidth = CalculateTextSizePixels(text, font).x;

		// Example: a screen 720 high gives 120. Text 600 wide with a maximum of 300 gives 60.
		// Empty text measures 0 wide, so the result is not finite.
		float size = GetFontTextureSize() * maximumWidth / textWidth;
		return size;
	}

	public static float GetTextSize(float maxLogicalSize, System.Collections.Generic.IList<string> items, string font)
	{
		Font fnt = GetFont(font);
		int maxLength = 0;
		foreach (string text in items)
		{
			if (text == null) continue;
			if (text.Length > maxLength)
			{
				maxLength = text.Length;
			}
		}

		float widthMod, heightMod;
		// The margin depends on the longest non-null item. Note that 3 characters get 0.7, less
		// than the 0.8 for 1 or 2.
		if (maxLength >= 5)
		{
			widthMod = maxLogicalSize * .95f;
			heightMod = maxLogicalSize * .95f;
		}
		else if (maxLength >= 4)
		{
			widthMod = maxLogicalSize * .9f;
			heightMod = maxLogicalSize * .9f;
		}
		else if (maxLength >= 3)
		{
			widthMod = maxLogicalSize * .7f;
			heightMod = maxLogicalSize * .7f;
		}
		else
		{
			widthMod = maxLogicalSize * .8f;
			heightMod = maxLogicalSize * .8f;
		}

		tempStyle.font = fnt;
		tempStyle.fontSize = GetFontTextureSize();

		// -1 marks "not measured yet". An empty list leaves both at -1 and gives a negative scale.
		float maxWidth = -1, maxHeight = -1;
		for (int i = 0; i < items.Count; i++)
		{
			Vector2 textSize = tempStyle.CalcSize(new GUIContent(items[i]));
			if (maxWidth < 0 || textSize.x > maxWidth)
			{
				maxWidth = textSize.x;
			}
			if (maxHeight < 0 || textSize.y > maxHeight)
			{
				maxHeight = textSize.y;
			}
		}

		//determine largest scale possible for all text elements to fit into a square of maxHeight x maxHeight.
		float scaleX = tempStyle.fontSize * widthMod / maxWidth;
		float scaleY = tempStyle.fontSize * heightMod / maxHeight;

		//use the smaller of the two scales 
		float newScale = Mathf.Min(scaleX, scaleY);
		return newScale;
	}

	private static Vector2 CalculateTextSizePixels(string text, string font)
	{
		var fnt = GetFont(font);

		tempStyle.font = fnt;
		tempStyle.fontSize = GetFontTextureSize(); 
		var textSize = tempStyle.CalcSize(new GUIContent(text));
		return textSize;
	}

	public static int GetFontTextureSize()
	{
		// Integer division: a screen 1080 high gives 180.
		return Screen.height / 6;
    }

	/// <summary>
	/// Clears the text in a GameObject.
	/// </summary>
	/// <param name="gameObject">The GameObject that the text is located on.</param>
	public static void ResetText(GameObject gameObject)
	{
		Transform textTransform = gameObject.transform.FindChild("Text");
		if (textTransform != null)
		{
			//set text for "Text" microgame element
			TextMesh textMesh = textTransform.GetComponent<TextMesh>();
			textMesh.text = string.Empty;
		}
	}

	/// <summary>
	/// Sets the text in a GameObject.
	/// </summary>
	/// <param name="gameObject">The GameObject that the text is located on.</param>
	/// <param name="text">The text to set.</param>
	public static GameObject SetText(GameObject gameObject, string text, float offsetX = 0, float offsetY = 0,
		TextAnchor anchor = TextAnchor.MiddleCenter, TextAlignment alignment = TextAlignment.Center)
	{
		Transform textTransform = gameObject.transform.FindChild("Text");
		if (textTransform != null)
		{
			//set text for "Text" microgame element
			textTransform.gameObject.SetActive(true);
			var textMeshPro = textTransform.GetComponent<TMPro.TextMeshPro>();
			if (textMeshPro != null)
			{
				textMeshPro.text = text;
				return textTransform.gameObject;
			}
			// A "Text" child without TextMeshPro throws. No "Text" child at all returns null.
			throw new System.InvalidOperationException("Only TextMeshPro is supported");

        }
		return null;
	}

	/// <summary>
	/// Sets the text in a GameObject.
	/// </summary>
	/// <param name="textObject">The GameObject that the text is located on.</param>
	/// <param name="text">The text to set.</param>
	public static void ResetText(GameObject textObject, string text, Color textColor, float textSizeWorldUnits, string font, float offsetX = 0, float offsetY = 0,
		TextAnchor anchor = TextAnchor.MiddleCenter, TextAlignment alignment = TextAlignment.Center, MeshRenderer renderer = null, TextMesh mesh = null)
	{
		TextMesh mesh2 = mesh;
		// Falls back to the TextMesh on textObject itself.
		if (mesh2 == null) mesh2 = textObject.GetComponent<TextMesh>();
		ResetText(textObject, text, textSizeWorldUnits, font, offsetX, offsetY, anchor, alignment, renderer, mesh2);
		mesh2.color = textColor;
	}

	/// <summary>
	/// Sets the text in a GameObject.
	/// </summary>
	/// <param name="textObject">The GameObject that the text is located on.</param>
	/// <param name="text">The text to set.</param>
	public static void ResetText(GameObject textObject, string text, float textSizeWorldUnits, string font, float offsetX = 0, float offsetY = 0,
		TextAnchor anchor = TextAnchor.MiddleCenter, TextAlignment alignment = TextAlignment.Center, MeshRenderer renderer = null, TextMesh mesh = null)
	{
		if (textObject != null)
		{
			MeshRenderer meshRenderer = renderer;
			TextMesh textMesh = mesh;

			if (meshRenderer == null) meshRenderer = textObject.GetComponent<MeshRenderer>();
			if (textMesh == null) textMesh = textObject.GetComponent<TextMesh>();

			if (offsetX != 0 || offsetY != 0)
			{
				// Positive offsetY moves the text down. The offset adds to the current position on
				// every call.
				textObject.transform.position += new Vector3(offsetX, -offsetY, 0);
            }

			textMesh.font = GetFont(font);
			textMesh.anchor = anchor;
			textMesh.alignment = alignment;
			//calculate number of pixels in font texture per world unit
			textMesh.fontSize = GetFontTextureSize();
			// characterSize is in logical units
			textMesh.characterSize = (textSizeWorldUnits * 10f) / textMesh.fontSize;
			textMesh.offsetZ = -0.001f;
			textMesh.GetComponent<Renderer>().sortingLayerID = 1;
			// Uses the font's own material so glyphs render from that font's texture.
			meshRenderer.material = textMesh.font.material;

			textMesh.text = text;
		}
	}

	/// <summary>
	/// Sets the text in a GameObject.
	/// </summary>
	/// <param name="gameObject">The GameObject that the text is located on.</param>
	/// <param name="text">The text to set.</param>
	public static GameObject SetText(GameObject gameObject, string text, Color textColor, float textSizeWorldUnits, string font, float offsetX = 0, float offsetY = 0,
		TextAnchor anchor = TextAnchor.MiddleCenter, TextAlignment alignment = TextAlignment.Center)
	{
        Transform textTransform = gameObject.transform.FindChild("Text");
        GameObject th;
		if(textTransform != null)
		{
			th = textTransform.gameObject;
		}
		else
		{
			th = new GameObject("Text");
			th.transform.parent = gameObject.transform;
			th.AddComponent<MeshRenderer>();
			TextMesh newTextMesh = th.AddComponent<TextMesh>();
			newTextMesh.offsetZ = -0.001f;
		}

		// position the object in the middle of the objcet we are attaching it to
		th.transform.position = gameObject.transform.position + new Vector3(offsetX, -offsetY);

		// The offsets were already applied above, so 0 is passed to keep them from being applied
		// twice.
		ResetText(th, text, textColor, textSizeWorldUnits, font, 0, 0, anchor, alignment);

		return th;
	}

	public static void DrawTextCentered(GameObject gameObject, string text, Color frontColor, float textSizeWorldUnits, string fontName, float centerXOfWidth, float centerYOfHeight)
	{
		// 0.5 means centred. Example: width 4 at 0.75 gives an offset of 1. Because SetText
		// negates y, a higher centerYOfHeight moves the text down.
		float offsetX = gameObject.GetBounds(true, false).size.x * (centerXOfWidth - 0.5f);
		float offsetY = gameObject.GetBounds(true, false).size.y * (centerYOfHeight - 0.5f);

		SetText(gameObject, text, frontColor, textSizeWorldUnits, fontName, offsetX, offsetY, TextAnchor.MiddleCenter, TextAlignment.Center);
	}

    /// <summary>
    /// Sets the text in a GameObject.
    /// </summary>
    /// <param name="gameObject">The GameObject that the text is located on.</param>
    /// <param name="text">The text to set.</param>
    public static void SetTextArea(GameObject gameObject, string text, Color frontColor, float textSizeWorldUnits, string font, float offsetX, float offsetY,
		float width, TextAnchor anchor = TextAnchor.MiddleCenter, TextAlignment alignment = TextAlignment.Left)
	{
		float spaceWidth = CalculateTextSizePixels(" ", font).x * textSizeWorldUnits;

        // Existing line breaks are kept as paragraph breaks, and each paragraph wraps from x = 0.
        var paragraphs = text.Split('\n');
		var sb = new System.Text.StringBuilder();

		for (int paragraphIndex = 0; paragraphIndex < paragraphs.Length; paragraphIndex++)
		{
			var curX = 0f;
            var paragraph = paragraphs[paragraphIndex];
            // Consecutive spaces give empty words, and each costs a space.
            var words = paragraph.Split(' ');
			for (int wordIndex = 0; wordIndex < words.Length; wordIndex++)
			{
				var word = words[wordIndex];
				var wordWidth = CalculateTextSizePixels(word, font).x * textSizeWorldUnits;

				if (wordIndex > 0)
				{
					// The first word of a line never wraps, so a word wider than width stays alone
					// on its line.
					if (curX + wordWidth > width)
					{
						sb.Append('\n');
						curX = 0;
					}
					else
					{
						sb.Append(' ');
						curX += spaceWidth;
					}
				}

				sb.Append(word);

				curX += wordWidth;
			}

			curX = 0;
			if (paragraphIndex < paragraphs.Length - 1)
			{
				sb.Append('\n');
			}
		}

		SetText(gameObject, sb.ToString(), frontColor, textSizeWorldUnits, font, offsetX, offsetY, anchor, alignment);
	}
	#endregion
}
