/*
 * Builds a compact per-level record with one entry per trial, holding target, answer, correctness
 * and times, and saves it to the current player's mini logs at level end. MiniLogger.Initialize
 * creates a MiniLog, starts it for the current level and subscribes it to the running trial game.
 * A trial becoming active starts an entry, item selections fill in its answer, and the trial
 * finishing adds the entry to the level record. The current trial entry is null between trials,
 * and events are recorded only while it exists.
 */
using QuateVia.ingame;
using System;
using UnityEngine;

namespace QuateVia.game.Logging {
    
    public class MiniLog
    {
        private class MiniLogEvent {
            public float timeStamp;
            public MiniLogEventType type;
            public MiniLogEvent(MiniLogEventType type) {
                // Time.realtimeSinceStartup counts real seconds since startup, regardless of time
                // scale.
                this.timeStamp = Time.realtimeSinceStartup;
                this.type = type;
            }
        }
        private Protobuf.Logging.ProtoMiniLog miniLog; // Log for whole level
        /// <summary>
        /// Null between trials; StartTrial creates it, and TrialFinished adds it to miniLog.trials
        /// and clears it.
        /// </summary>
        private Protobuf.Logging.ProtoMiniLogTrial currentMiniLogTrial; // Log for the current trial
        private enum MiniLogEventType { TrialStarted, AnswerSelected, TrialEnded, PauseStarted, PauseEnded };
        private System.Collections.Generic.List<MiniLogEvent> trialEvents = new System.Collections.Generic.List<MiniLogEvent>();

        public MiniLog() {
                
        }
        /// <summary>
        /// Times are stored as float seconds; a finish with no open trial adds nothing to the level
        /// record.
        /// </summary>
        public virtual void TrialFinished(TrialResult result, TimeSpan trialTime, TimeSpan trialSelectableTime, TimeSpan pauseTime) {
            RecordEvent(MiniLogEventType.TrialEnded);
            if (currentMiniLogTrial != null) {
                currentMiniLogTrial.trialTime = (float)trialTime.TotalSeconds;
                currentMiniLogTrial.trialSelectableTime = (float)trialSelectableTime.TotalSeconds;
                currentMiniLogTrial.pauseTime = (float)pauseTime.TotalSeconds;
                
                miniLog.trials.Add(currentMiniLogTrial);
            }

            currentMiniLogTrial = null;
        }

        public virtual void PlayerSelectedAnswer(string item, TrialResult trialResult, TrialResult trialResultBefore) {
            if(trialResultBefore == TrialResult.Wrong) { // If answer was already been marked wrong, we don't change anything
                return;
            }
            // A selection outside a trial is treated as an error rather than ignored.
            if (currentMiniLogTrial == null) {
                throw new Exception("No trial being logged!");
            }

            // Only CorrectOnFirst counts as correct, and each selection overwrites the flag with
            // its own result.
            currentMiniLogTrial.answerWasCorrect = trialResult == TrialResult.CorrectOnFirst;
            // Handling multiple selections
            if (currentMiniLogTrial.answer == null) {
                currentMiniLogTrial.answer = item;
            } else if (currentMiniLogTrial.answer != item) {
                // Compares with the whole accumulated string: selecting A then A keeps "A", A then
                // B gives "A|B", and A, B, A gives "A|B|A".
                currentMiniLogTrial.answer += "|" + item;
            }

            RecordEvent(MiniLogEventType.AnswerSelected);
        }

        public virtual void LogTrialItems(System.Collections.Generic.IList<adaptation.TrialItem> trialItems) {
            System.Text.StringBuilder sb = new System.Text.StringBuilder();
            // Only target items are joined, with '|' in list order; targets b and d give "b|d",
            // and no targets give an empty string.
            for (int i = 0; i < trialItems.Count; i++) {
                var item = trialItems[i];
                if (item.isTarget) {
                    if (sb.Length > 0) {
                        sb.Append("|");
                    }
                    sb.Append(item.loggingName);
                }
            }
            // Needs a current trial, which StartTrial creates before calling this.
            currentMiniLogTrial.target = sb.ToString();
        }

        public virtual void StartLog(levels.GameLevel level, long startTimeStamp) {
            miniLog = new Protobuf.Logging.ProtoMiniLog();
            miniLog.startDate = startTimeStamp;
            miniLog.levelName = level.FullName;
            Debug.Log("MiniLog startDate " + miniLog.startDate);
        }

        public virtual void StartTrial(adaptation.Trial trial, System.Collections.Generic.List<adaptation.TrialItem> trialItems) {
            currentMiniLogTrial = new Protobuf.Logging.ProtoMiniLogTrial();

            // The event history covers only the current trial.
            trialEvents.Clear();
            RecordEvent(MiniLogEventType.TrialStarted);

            LogTrialItems(trialItems);
        }

        public virtual void EndLevel() {
            // Level time is the module's elapsed time at the moment EndLevel runs.
            miniLog.levelTime = (float)ModuleTime.instance.elapsedModuleTime.TotalSeconds;
            player.PlayerHandler.CurrentPlayer.MiniLogs.SaveMiniLog(miniLog, true);
        }

        internal float GetLevelTrialTime() {
            return miniLog.GetTotalTrialTime();
        }

        private void RecordEvent(MiniLogEventType type) {
            if (currentMiniLogTrial != null) {
                trialEvents.Add(new MiniLogEvent(type));
            }
        }
    }

    public class MiniLogger
    {
        private ingame.BaseTrialGame gameModule;
        private void ItemSelectedListener(string itemLoggingName, bool correct) {
            miniLog.PlayerSelectedAnswer(itemLoggingName, gameModule.trialResult, gameModule.trialResultBefore);
        }
        public MiniLog miniLog { get; private set; }
        public MiniLogger() {
        }

        /// <summary>
        /// Needs a current level and a BaseTrialGame module; each call creates a new MiniLog and
        /// attaches another set of handlers.
        /// </summary>
        public void Initialize(long startTimeStamp) {
            miniLog = new MiniLog();
            miniLog.StartLog(ingame.GameHandler.Instance.CurrentLevel, startTimeStamp);
            gameModule = GameModule.FindModule<ingame.BaseTrialGame>();

            gameModule.LevelEndedEvent += miniLog.EndLevel;

            var trialBehaviour = gameModule.trialBehaviour;
            trialBehaviour.trialEvents.TrialActiveEvent += () => miniLog.StartTrial(gameModule.activeTrial, trialBehaviour.activeTrialItems);
            // Reads the trial result and the three time spans from the module at the moment the
            // trial finishes.
            trialBehaviour.trialEvents.TrialFinishedEvent += () => miniLog.TrialFinished(gameModule.trialResult, gameModule.trialTimeCounter.trialTime, gameModule.trialTimeCounter.trialSelectableTime, gameModule.trialTimeCounter.pauseTime);

            var itemBehaviour = gameModule.itemBehaviour;
            itemBehaviour.itemEvents.TrialSelectedEvent += ItemSelectedListener;
        }
    }
}
