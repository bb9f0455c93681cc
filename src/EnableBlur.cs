/*
 * Enables blur on a capable quality level by activating both pass objects and rendering this
 * camera into backgroundRT; disabling restores screen output.
 */
using UnityEngine;

[RequireComponent(typeof(Camera))]
public class EnableBlur : MonoBehaviour {
	public GameObject firstPass;
	public GameObject finalPass;
	public RenderTexture backgroundRT;

	void OnEnable() {
		if (!Application.isMobilePlatform) {
			if (QualitySettings.GetQualityLevel() > 0) {
				SetupBlur(true);
			}
		} else if (QualitySettings.GetQualityLevel() >= QualitySettings.names.Length - 2) {
			SetupBlur(true);
		}
	}

	void OnDisable() {
		SetupBlur(false);
	}

	void SetupBlur(bool enabled) {
		if (firstPass != null && finalPass != null) {
			firstPass.SetActive(enabled);
			finalPass.SetActive(enabled);
		}
		GetComponent<Camera>().targetTexture = enabled ? backgroundRT : null;
	}

}
