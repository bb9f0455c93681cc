/*
 * Fills a stat row's name and value labels and icon, skipping any reference left unassigned.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class PlayerManagerStatRow : MonoBehaviour
{
	public TMP_Text statName;

	public TMP_Text statValue;

	public Image icon;

	public void SetIconColor(Color col)
	{
		if (icon != null)
			icon.color = col;
	}

	public void SetText(string stat, string value, Sprite icon = null)
	{
		if (statName != null)
			statName.text = stat;
		if (statValue != null)
			statValue.text = value;
		// A null sprite hides the icon object instead of clearing it, and a given sprite shows it
		// again.
		if (this.icon != null)
		{
			if (icon != null)
			{
				this.icon.gameObject.SetActive(true);
				this.icon.sprite = icon;
			}
			else
				this.icon.gameObject.SetActive(false);
		}
	}
}
