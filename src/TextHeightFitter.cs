using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Simple way to resize layout element based on maximum height.
/// </summary>
public class TextHeightFitter : MonoBehaviour
{
	public TextMeshProUGUI tmp;
	public LayoutElement layoutElement;
	public float maxHeight = 600;

	private void Update()
	{
		UpdateLayoutSize();
	}

	void UpdateLayoutSize()
	{
		// Adds 2 to the text height, caps it at maxHeight and keeps it at or above minHeight; text
		// 700 high gives 600.
		float preferredHeight = Mathf.Min(maxHeight, tmp.preferredHeight + 2);
		layoutElement.preferredHeight = Mathf.Max(layoutElement.minHeight, preferredHeight);
	}
}
