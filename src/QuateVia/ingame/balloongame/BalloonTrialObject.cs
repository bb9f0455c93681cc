/*
 * Balloon version of a trial object. Fading darkens the balloon to 60% of its colour at full
 * opacity and makes that the highlight base. Resetting clears the item, restores the original
 * colour and disables the object.
 */
using System.Collections;
using UnityEngine;

namespace QuateVia.ingame.balloongame {
	public class BalloonTrialObject : TrialObject {

		[SerializeField] Balloon m_balloon;

		public Balloon Balloon {
			get {
				if (m_balloon == null) {
					m_balloon = GetComponent<Balloon>();
				}
				return m_balloon;
			}
		}

		public override IEnumerator Fade() {
			Color dimColor = Balloon.Color * 0.6f;
			dimColor.a = 1;
			Balloon.Color = dimColor;
			Balloon.hilighter.baseColor = dimColor;
			yield break;
		}

		public override void ResetTrialObject() {
			Item = null;
			name = "Balloon";
			Balloon.hilighter.baseColor = Balloon.OriginalColor;
			Balloon.hilighter.SetSpriteColors(Balloon.hilighter.baseColor);
			ItemState = TrialItemState.DISABLED;
			TextEnabled = false;
		}
	}
}
