/*
 * Runs balloon-specific steps around a trial. ShowBalloons waits for the spawned balloons to stop
 * rising or dropping, then shows their text and lets them drift. The end routine clears a hit
 * balloon from the module's last selected target before the shared base end animation runs. Both
 * routines depend on the trialAnimPlaying flag, which ShowBalloons holds true while it works.
 */
using System.Collections;
using System.Collections.Generic;
using QuateVia.adaptation;
using QuateVia.ingame;
using UnityEngine;

public class PirateGameTrialBehaviour : BaseTrialBehaviour
{
	private PirateGame _module;

	public PirateGame Module
	{
		get
		{
			if (_module == null)
			{
				// The cast is done once and cached; if baseModule is not a PirateGame, the cast
				// throws.
				_module = (PirateGame) baseModule;
			}
			return _module;
		}
	}

	protected override IEnumerator PlayTrialEndAnimationRoutine()
	{
		while (baseModule.trialBehaviour.trialAnimPlaying)
			yield return null;

		for (int i = Module.trialItemFactory.activeTrialObjects.Count - 1; i >= 0; i--)
		{
			HotAirBalloon balloon = Module.trialItemFactory.activeTrialObjects[i].GetComponent<HotAirBalloon>();
			// Hit balloon might temporarily remain as `lastSelectedTrialTarget`.
			if (balloon.isHit && balloon == Module.lastSelectedTrialTarget)
				Module.lastSelectedTrialTarget = null;
		}

		yield return StartCoroutine(base.PlayTrialEndAnimationRoutine());
	}

	/// <summary>
	/// Show all the balloons currently in the scene.<br/>
	/// Only show the balloons once they stop moving.
	/// Once we know this, we start making the balloons drift.
	/// </summary>
	public IEnumerator ShowBalloons()
	{
		trialAnimPlaying = true;
		List<HotAirBalloon> balloons = new List<HotAirBalloon>(Module.trialItemFactory.activeTrialObjects.Count);
		for (int i = 0; i < Module.trialItemFactory.activeTrialObjects.Count; i++)
		{
			HotAirBalloon b = Module.trialItemFactory.activeTrialObjects[i].GetComponent<HotAirBalloon>();
			balloons.Add(b);
		}

		int movingBalloons;
		do
		{
			movingBalloons = 0;
			// Moving balloons are counted afresh every frame, and the loop always yields at least
			// one frame even if no balloon is moving.
			for (int i = 0; i < balloons.Count; i++)
			{
				HotAirBalloon b = balloons[i];
				if (b.IsRising || b.IsDropping)
					movingBalloons++;
			}

			yield return null;
		} while (movingBalloons > 0);

		for (int i = 0; i < balloons.Count; i++)
		{
			// Trial objects and balloons are paired by index, so the factory list must keep its
			// order and count during the wait above.
			BaseTrialObject trialObject = Module.trialItemFactory.activeTrialObjects[i];
			HotAirBalloon balloon = balloons[i];
			balloon.name = trialObject.Item.RichText;
			balloon.FadeText(false, 0.25f);
			balloon.enableDrifting = true;
			balloon.ParticleTintColor = Module.ParticleTintColor;
		}

		baseModule.PlayTrialInstruction(0, null);

		trialAnimPlaying = false;
	}
}
