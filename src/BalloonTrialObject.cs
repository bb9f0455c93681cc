/*
 * Balloon version of a trial object. Fade dims the balloon to 60% color with full alpha, makes
 * that the highlighter base and finishes at once. Reset clears the item, restores the original
 * color through the highlighter, and disables the item and its text.
 */
using UnityEngine;
using System.Collections;

public class BalloonTrialObject : TrialObject {
	
	[SerializeField]
	private Balloon m_balloon;
	public Balloon Balloon {
		get {
			if(m_balloon == null) {
				m_balloon = GetComponent<Balloon>();
			}
			return m_balloon;
		}
	}
	
	public override IEnumerator Fade()
	{
		// BALLOON COLOR
		Color dimColor = Balloon.Color * 0.6f;
		dimColor.a = 1f;
		Balloon.Color = dimColor;
		
		// HIGHLIGHTER
		SpriteColorHighlighter hilighter = GetComponent<SpriteColorHighlighter>();
		hilighter.baseColor = dimColor;
		
		yield break;
	}
	
	public override void Reset () {
		Item = null;
		name = "Balloon";
		SpriteColorHighlighter hilighter = GetComponent<SpriteColorHighlighter>();
		hilighter.baseColor = Balloon.OriginalColor;
		hilighter.SetSpriteColors(hilighter.baseColor);
		ItemState = TrialItemState.DISABLED;
		TextEnabled = false;
	}
}
