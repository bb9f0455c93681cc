/*
 * Returns a pooled mesh item to a neutral state before reuse, clearing scale, listeners, item and
 * the text child's content and transparency, then runs the base reset.
 */
using UnityEngine;
using QuateVia.game;
using QuateVia.adaptation;

public class MeshTrialObject : TrialObject
{
	public override void ResetTrialObject()
	{
		gameObject.StopPulseAnimation();
		gameObject.transform.localScale = Vector3.one;
		gameObject.RemoveEventListeners();
		Item = null;
		Transform child = transform.FindChild("Text");
		if (child != null)
		{
			TextMesh textMesh = child.GetComponent<TextMesh>();
			Color c = textMesh.color;
			c.a = 1;
			textMesh.color = c;
			textMesh.text = string.Empty;
		}
		base.ResetTrialObject();
	}
}
