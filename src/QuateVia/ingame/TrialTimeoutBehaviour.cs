// Handle changes to trial item visibility when trial timeout is used

using System.Diagnostics;
using QuateVia.ingame;
using UnityEngine.UI;

namespace QuateVia.ingame
{
    /// <summary>
    /// Trial timeout on trials.
    /// </summary>
    public class TrialTimeoutBehaviour : BaseBehaviour
    {
        /// <summary>
        /// Measures the real elapsed time of the active trial. It runs from TrialActive until
        /// TrialEnding and is stopped while the game is paused.
        /// </summary>
        private Stopwatch timer;
        /// <summary>
        /// Records that the timer should resume after a pause. It is cleared when the trial ends,
        /// so unpausing afterwards does not restart the timer.
        /// </summary>
        private bool wasRunning;

        private ReadingSpeedAjuster timeoutAdjuster;
        private float timeoutValue;
        public bool fadingText { get; set; }

        public event DefaultDelegate timeoutEvent;

        /// <summary>
        /// Start creates the timer before the first Update reads it, and hooks trial start, trial
        /// end and pause.
        /// </summary>
        void Start()
        {
            timer = new Stopwatch();

            baseModule.trialBehaviour.trialEvents.TrialActiveEvent += TrialActive;
            baseModule.trialBehaviour.trialEvents.TrialEndingEvent += TrialEnding;

            Game.Instance.PauseEvent += PauseListener;
        }

        /// <summary>
        /// Only an adaptive timeout subscribes to TrialFinished, so the adjuster receives results
        /// only when it exists. Otherwise the fixed timeout from the settings is kept.
        /// </summary>
        public void Init(QuateVia.levels.LevelSettings.TrialSettings trialSettings)
        {
            timeoutValue = trialSettings.trialTimeout;
            if (trialSettings.fadeTexts)
            {
                fadingText = true;
            }
            if (trialSettings.adaptiveTimeout)
            {
                timeoutAdjuster = new ReadingSpeedAjuster();
                baseModule.trialBehaviour.trialEvents.TrialFinishedEvent += TrialFinished;
            }
        }

        void OnDestroy()
        {
            if (!Game.Exited)
            {
                Game.Instance.PauseEvent -= PauseListener;
            }
        }

        void Update()
        {
            if (timer.IsRunning)
            {
                // Past the limit, the texts return to full alpha and timeoutEvent is raised. The
                // timer keeps running, so this repeats every frame until TrialEnding or a pause
                // stops it.
                if (timer.Elapsed.TotalSeconds > timeoutValue)
                {
                    UnityEngine.Debug.Log("Trial TIMEOUT " + timer.Elapsed.TotalSeconds);
                    SetTextAlpha(1.0f);
                    if (timeoutEvent != null)
                    {
                        timeoutEvent();
                    }
                }
                else if (fadingText)
                {
                    // Alpha falls linearly with elapsed time: a 4 s timeout at 1 s gives 0.75.
                    float textAlpha = (float)(1 - timer.Elapsed.TotalSeconds / timeoutValue);
                    SetTextAlpha(textAlpha);
                }
            }
        }

        void SetTextAlpha(float alpha)
        {
            for (int i = 0; i < baseModule.trialItemFactory.activeTrialObjects.Count; ++i)
            {
                BaseTrialObject item = baseModule.trialItemFactory.activeTrialObjects[i];
                if (item.text != null)
                {
                    item.text.alpha = alpha;
                }
            }
        }

        private void TrialActive()
        {
            if (fadingText)
            {
                SetTextAlpha(1.0f);
            }
            timer.Reset();
            timer.Start();
            wasRunning = true;

            if (timeoutAdjuster != null)
            {
                // With an adaptive timeout, the limit is recomputed for each trial from its active
                // objects, replacing the value set by Init.
                timeoutValue = timeoutAdjuster.GetValue(baseModule.trialItemFactory.activeTrialObjects);
            }
        }

        private void TrialEnding()
        {
            wasRunning = false;
            timer.Stop();
        }

        void TrialFinished()
        {
            timeoutAdjuster.UpdateValue(baseModule.trialResult);
        }

        /// <summary>
        /// Pausing stops a running timer and marks it for resumption. Unpausing restarts it only if
        /// it was marked, so time spent paused is not counted against the trial.
        /// </summary>
        void PauseListener(bool value, PauseCause cause)
        {
            if (value)
            {
                if (timer.IsRunning)
                {
                    wasRunning = true;
                    timer.Stop();
                }
            }
            else
            {
                if (wasRunning)
                {
                    timer.Start();
                }
            }
        }
    }
}
