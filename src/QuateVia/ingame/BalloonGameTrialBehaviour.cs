/*
 * At trial end it polls each frame until trialAnimPlaying clears, then resets all trial items
 * through the factory.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Collections;
using QuateVia.ingame;

namespace QuateVia.ingame {
	public class BalloonGameTrialBehaviour : BaseTrialBehaviour {
		public int minimumItemsPerTrial = 1;
		
		protected override IEnumerator PlayTrialEndAnimationRoutine() {
			while(trialAnimPlaying) {
				yield return null;
			}
			
			baseModule.trialItemFactory.ResetTrialItems();
		}
	}
}
