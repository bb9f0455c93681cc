/*
 * Waits frame by frame until trialAnimPlaying clears, then has the item factory reset the trial
 * items.
 */
using System.Collections;

namespace QuateVia.ingame.balloongame {
	public class BalloonGameTrialBehaviour : BaseTrialBehaviour {

		public int minimumItemsPerTrial = 1;

		protected override IEnumerator PlayTrialEndAnimationRoutine() {
			while (trialAnimPlaying) {
				yield return null;
			}
			baseModule.trialItemFactory.ResetTrialItems();
		}
	}
}
