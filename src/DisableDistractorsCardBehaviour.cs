/*
 * Ingame card that disables up to disableDistractors non-target trial objects after disableDelay
 * seconds. It does this once when used and again at the start of each trial. Pending disable and
 * fade coroutines are run on gameModule and stopped when a trial ends. A trial counts toward the
 * card's expiry only if it actually disabled something.
 */
using System.Collections;
using System.Collections.Generic;
using QuateVia;
using UnityEngine;

public class DisableDistractorsCardBehaviour : ExpiringTrialCardBehaviour
{
    public int disableDistractors = 1;
    public float disableDelay = 1.0f;

    private bool cardUsed = false;
    protected override bool CardUsed
    {
        get { return cardUsed; }
    }

    /// <summary>
    /// The distractors picked in the current trial; OnTrialEnded reads the count and then clears
    /// it.
    /// </summary>
    private List<BaseTrialObject> disabledDistractors = new List<BaseTrialObject>();

    private void Awake()
    {
    }

    public override bool Use()
    {
        bool canUse = CanUse();
        if (canUse)
        {
            cardUsed = true;

            DisableDistractors();
        }

        return canUse;
    }

    protected override void OnTrialStarted()
    {
        // Disables before the base call, so the objects are already being handled when
        // Card.NotifyUse fires.
        DisableDistractors();   
        base.OnTrialStarted();
    }

    protected override void OnTrialEnding()
    {
        base.OnTrialEnding();

        StopDisableRoutines();
    }

    protected override void OnTrialEnded(out bool reduceDurationOnTrial)
    {
        base.OnTrialEnded(out reduceDurationOnTrial);

        // Overrides the base's true: trials in which no distractor could be disabled do not use up
        // the card's duration.
        reduceDurationOnTrial = disabledDistractors.Count > 0;
        disabledDistractors.Clear();
    }

    /// <summary>
    /// Static, so every instance of this card shares one list, and StopDisableRoutines stops the
    /// routines started by all of them.
    /// </summary>
    static List<IEnumerator> disableRoutines = new List<IEnumerator>();

    private void StopDisableRoutines()
    {
        for (int i = 0; i < disableRoutines.Count; i++)
        {
            gameModule.StopCoroutine(disableRoutines[i]);
        }

        disableRoutines.Clear();
    }

    private void DisableDistractors()
    {
        // Stops delays still pending from a previous call, so objects picked earlier are not
        // disabled later on.
        StopDisableRoutines();

        disabledDistractors.Clear();

        for (int i = 0; i < gameModule.trialItemFactory.activeTrialObjects.Count; i++)
        {
            BaseTrialObject item = gameModule.trialItemFactory.activeTrialObjects[i];

            DelayedTrialItemResetter resetter = item.GetComponent<DelayedTrialItemResetter>();
            // Objects that are being reset are skipped and do not count toward the limit.
            if (resetter != null && resetter.IsResetting)
            {
                continue;
            }

            if (item.Item.isTarget == false)
            {
                var routine = DisableTrialObject(item, disableDelay);
                disableRoutines.Add(routine);
                gameModule.StartCoroutine(routine);
                disabledDistractors.Add(item);

                // Objects are taken in list order, so with a limit of 1 only the first eligible
                // distractor is disabled.
                if (disabledDistractors.Count >= disableDistractors)
                {
                    return;
                }
            }
        }
    }

    /// <summary>
    /// Waits, marks the object DISABLED, and then starts its fade if it supports one.
    /// </summary>
    private IEnumerator DisableTrialObject(BaseTrialObject trialObject, float delay)
    {
        if (delay > 0.0f)
        {
            yield return new WaitForSeconds(delay);
        }

        trialObject.ItemState = BaseTrialObject.TrialItemState.DISABLED;

        if (trialObject.IsFadeSupported())
        {
            var routine = trialObject.Fade();
            // The fade routine is also tracked, so ending the trial stops fades that are still
            // running.
            disableRoutines.Add(routine);
            gameModule.StartCoroutine(routine);
        }
    }
}
