/*
 * Base for ingame cards that last a number of trials. Start subscribes to the game module's trial
 * events and OnDestroy unsubscribes. The start and finish handlers do nothing unless the card has
 * been used, has not expired and is in the INGAME category. Each finished trial that the subclass
 * reports as counting lowers durationInTrials, and reaching zero expires the card.
 */
using UnityEngine;

public abstract class ExpiringTrialCardBehaviour : TrialCardBehaviour
{
    public int durationInTrials;

    private bool hasExpired = false;

    protected abstract bool CardUsed { get; }
    
    private void Start()
    {
        if (gameModule != null && gameModule.trialBehaviour != null)
        {
            // TrialEndingEvent is bound directly to OnTrialEnding, so unlike the other two
            // handlers it runs without the used, expired and category checks.
            gameModule.trialBehaviour.trialEvents.TrialEndingEvent += OnTrialEnding;
            gameModule.trialBehaviour.trialEvents.TrialFinishedEvent += TrialFinished;
            gameModule.trialBehaviour.trialEvents.TrialActiveEvent += TrialStarted;
        }
    }

    private void OnDestroy()
    {
        if (gameModule != null && gameModule.trialBehaviour != null)
        {
            gameModule.trialBehaviour.trialEvents.TrialEndingEvent -= OnTrialEnding;
            gameModule.trialBehaviour.trialEvents.TrialFinishedEvent -= TrialFinished;
            gameModule.trialBehaviour.trialEvents.TrialActiveEvent -= TrialStarted;
        }
    }

    protected virtual void OnExpire()
    {
        Card.NotifyUsingEnded();
    }

    protected virtual void OnTrialStarted()
    {
        Card.NotifyUse();
    }

    protected virtual void OnTrialEnding()
    {
    }

    protected virtual void OnTrialEnded(out bool reduceDurationOnTrial)
    {
        reduceDurationOnTrial = true;
    }

    protected void TrialStarted()
    {
        if (CardUsed == false
            || hasExpired
            || Card.Category != CardCategory.INGAME)
        {
            return;
        }
        
        OnTrialStarted();
    }
    
    protected void TrialFinished()
    {
        if (CardUsed == false
            || hasExpired
            || Card.Category != CardCategory.INGAME)
        {
            return;
        }

        bool reduceTrial = false;
        // The subclass decides whether this trial counts; the base implementation always counts
        // it.
        OnTrialEnded(out reduceTrial);

        if (reduceTrial)
        {
            durationInTrials--;
        }

        // With durationInTrials = 2, the card expires after the second counted trial; a value of 0
        // or less expires it on the first finish that passes the checks, whether or not that trial
        // counted.
        if (durationInTrials <= 0)
        {
            hasExpired = true;
            OnExpire();
            // Only the finish handler is removed here; TrialStarted stays subscribed but returns
            // early because hasExpired is now set.
            gameModule.trialBehaviour.trialEvents.TrialFinishedEvent -= TrialFinished;
        }
    }
}
