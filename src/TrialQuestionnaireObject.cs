/*
 * Keeps the label showing the current item's rich text, refreshed whenever Item is set and once at
 * Awake; with no item it shows an empty string.
 */
using QuateVia.adaptation;
using UnityEngine;

public class TrialQuestionnaireObject : TrialObject
{
    public override TrialItem Item
    {
        get { return base.Item; }
        set { base.Item = value; UpdateText(); }
    }

    private void UpdateText()
    {
        if (text != null)
        {
            text.text = Item != null ? Item.RichText : string.Empty;
        }
    }

	protected override void Awake()
	{
		base.Awake();
        UpdateText();
	}
}
