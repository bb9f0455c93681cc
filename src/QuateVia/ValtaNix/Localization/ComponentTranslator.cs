using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace QuateVia.ValtaNix.Localization
{
	/// <summary>
	/// Translates the label (Text or TextMeshPro) on its object when it starts: the key is the key field, or the
	/// label's text as set in the scene. Disable it before it starts to keep a text set by code.
	/// </summary>
	public class ComponentTranslator : MonoBehaviour
	{
		public string key;
		public string sheet = TK.SHEET_DEFAULT;

		void Start()
		{
			// TextMeshPro comes first; if both labels exist, only the TextMeshPro one is
			// translated.
			TMP_Text tmpText = GetComponent<TMP_Text>();
			if (tmpText != null)
			{
				// With no key set, the text from the scene is itself used as the key.
				tmpText.text = Language.Get(string.IsNullOrEmpty(key) ? tmpText.text : key, sheet);
				return;
			}

			Text text = GetComponent<Text>();
			if (text != null)
			{
				text.text = Language.Get(string.IsNullOrEmpty(key) ? text.text : key, sheet);
			}
		}
	}
}
