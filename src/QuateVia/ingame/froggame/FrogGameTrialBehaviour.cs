/*
 * Frog game trial flow. After the base trial start finishes it plays the trial instruction. At
 * trial end it waits for the running trial animation, then moves the current flowers into the
 * previous-flowers list and reparents each through the trial item factory.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using QuateVia.ingame.wordtrainer;
using UnityEngine;
using Object = UnityEngine.Object;

namespace QuateVia.ingame.froggame
{

	/// <summary>
	/// Trial behaviour that does flower-related animations
	/// </summary>
	public class FrogGameTrialBehaviour : BaseTrialBehaviour {

		private void ClearFlowers() {
			FrogGame gameModule = (FrogGame)baseModule;

			// Cleared first so previousFlowers holds only the flowers of the trial that just
			// ended.
			gameModule.previousFlowers.Clear();
			gameModule.previousFlowers.AddRange(gameModule.flowers);

			gameModule.flowers.Clear();
			for (int i = 0; i < gameModule.previousFlowers.Count; i++) {
				GameObject go = gameModule.previousFlowers[i];
				gameModule.trialItemFactory.SetTrialItemParent(go.transform, false, true);
			}
		}

		protected override IEnumerator PlayTrialEndAnimationRoutine()
		{
			while (trialAnimPlaying)
			{
				yield return null;
			}
			
			ClearFlowers();
			yield return null;
		}

		protected internal override IEnumerator StartTrialRoutine(float startDelay)
		{
			yield return StartCoroutine(base.StartTrialRoutine(startDelay));
			((FrogGame)baseModule).PlayTrialInstruction();
		}
	}
}
