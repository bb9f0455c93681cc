/*
 * Measures the current trial's duration, the part of it in which items could be clicked, and the
 * time spent paused, using three stopwatches driven by trial events and the game's pause event.
 * The constructor subscribes to both, so a BaseTrialGame module must already exist; Dispose
 * removes only the pause handler.
 */
using System;
using QuateVia;
using QuateVia.ingame;
using System.Diagnostics;

public class TrialTimeCounter : IDisposable {
    private BaseTrialBehaviour trialBehaviour;

    private bool calculatingTrialTime = false;
    private bool calculatingActiveTime = false;

    private Stopwatch trialTimeWatch = new Stopwatch();
    private Stopwatch trialSelectableTimeWatch = new Stopwatch();

    private Stopwatch pauseWatch = new Stopwatch();

    public TrialTimeCounter() {
        BaseTrialGame module = GameModule.FindModule<BaseTrialGame>();
        if (module == null) {
            throw new InvalidOperationException("TrialTimeCounter could not find BaseTrialGame");
        }
        this.trialBehaviour = module.trialBehaviour;
        trialBehaviour.trialEvents.TrialStartingEvent += TrialStarting;
        trialBehaviour.trialEvents.TrialFinishedEvent += TrialFinished;
        trialBehaviour.trialEvents.ItemsClickableEvent += TrialItemsClickable;

        Game.Instance.PauseEvent += PauseEvent;
    }

    public TimeSpan trialTime { get { return trialTimeWatch.Elapsed; } }
    public TimeSpan trialSelectableTime { get { return trialSelectableTimeWatch.Elapsed; } }
    public TimeSpan pauseTime { get { return pauseWatch.Elapsed; } }

    public void Dispose() {
        if (!Game.Exited) {
            Game.Instance.PauseEvent -= PauseEvent;
        }
    }

    /// <summary>
    /// Every trial start resets all three watches; only the total watch starts here, and the
    /// selectable watch waits for the items to become clickable.
    /// </summary>
    private void TrialStarting() {
        calculatingTrialTime = true;
        pauseWatch.Reset();
        trialTimeWatch.Reset();
        trialSelectableTimeWatch.Reset();
        trialTimeWatch.Start();
    }

    private void TrialFinished() {
        calculatingTrialTime = false;
        trialTimeWatch.Stop();
        trialSelectableTimeWatch.Stop();
        pauseWatch.Stop();
    }

    private void TrialItemsClickable(bool value) {
        if (value) {
            calculatingActiveTime = true;
            trialSelectableTimeWatch.Start();
        } else {
            calculatingActiveTime = false;
            trialSelectableTimeWatch.Stop();
        }
    }

    /// <summary>
    /// Pausing stops the trial watches even outside a trial. Resuming restarts them only inside a
    /// trial, and restarts the selectable watch only if items were clickable. For example, a 2 s
    /// pause mid-trial adds 2 s to pauseTime and nothing to trialTime.
    /// </summary>
    private void PauseEvent(bool pauseStatus, PauseCause cause) {
        if (pauseStatus) {
            if (calculatingTrialTime) {
                pauseWatch.Start();
            }
            trialTimeWatch.Stop();
            trialSelectableTimeWatch.Stop();
        } else {
            pauseWatch.Stop();
            if (calculatingTrialTime) {
                trialTimeWatch.Start();
                if (calculatingActiveTime) {
                    trialSelectableTimeWatch.Start();
                }
            }
        }
    }

}
