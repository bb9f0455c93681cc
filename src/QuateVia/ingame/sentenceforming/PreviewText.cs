/*
 * Read-only access to the text of a TextMeshProUGUI assigned in the inspector.
 */
using TMPro;
using UnityEngine;

namespace QuateVia.ingame.sentenceforming {
	public class PreviewText : MonoBehaviour {

		public string text {
			get {
				return tmp.text;
			}
		}

		[SerializeField]
		private TextMeshProUGUI tmp;

	}
}
