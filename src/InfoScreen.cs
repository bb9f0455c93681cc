/*
 * Shows the notice found by InfoLookup, hiding the read-more button when there is no link; the
 * buttons open that link or activate the stored next scene.
 */
using QuateVia;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class InfoScreen : MonoBehaviour {
	
	public GameObject continueButton;
	public GameObject readMoreButton;
	public TextMeshProUGUI text;

	protected void Start () {
		if (InfoLookup.lookup != null) {
			InfoLookup lookup = InfoLookup.lookup;
			if (lookup.link == null) {
				readMoreButton.SetActive(false);
			}
			text.text = lookup.TextToShow;
		}
	}

	public void StartNextModule() {
		Game.Instance.ActivateModule(InfoLookup.lookup.NextModule);
	}

	public void OpenLink() {
		Application.OpenURL(InfoLookup.lookup.link);
	}
}
