using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using QuateVia.adaptation;
using QuateVia.ingame;
using QuateVia.levels;
using QuateVia.player;
using UnityEngine.StandIn;
using Xunit;

namespace QuateVia.Tests
{
    /// <summary>
    /// Base of the level and adaptation tests: a fresh world, a current player of its own whose data goes to a folder
    /// of its own, and the shipped level catalogue loaded as the game loads it.
    /// </summary>
    public abstract class LevelPlay : IDisposable
    {
        /// <summary>
        /// Counts down from -1000, so every test's player has its own negative id.
        /// </summary>
        static long nextPlayerID = -1000;
        /// <summary>
        /// A new folder per test, so no player data carries over between tests.
        /// </summary>
        readonly string dataRoot = Path.Combine(Path.GetTempPath(), "qv-levels-" + Guid.NewGuid().ToString("N"));
        /// <summary>
        /// Read at construction, before the constructor points DataRoot at the test folder.
        /// </summary>
        readonly string oldDataRoot = Folders.DataRoot;
        protected readonly Player player;

        protected LevelPlay()
        {
            Folders.DataRoot = dataRoot;
            PlayerLoop.Reset();
            // The Game of an earlier test went with its world; its logger must not hear of this test's player.
            PlayerHandler.PlayerChangedEvent = null;
            player = new Player(nextPlayerID--);
            PlayerHandler.CurrentPlayer = player;
            // Set again because other tests switch the catalogue path.
            GameLevels.LevelsResourcePath = "levels/levels.txt";
            GameLevels.CreateInstance();
        }

        public void Dispose()
        {
            Folders.DataRoot = oldDataRoot;
            // Deleted recursively, and only when the test actually wrote data there.
            if (Directory.Exists(dataRoot)) Directory.Delete(dataRoot, true);
        }

        /// <summary>The adaptation of a level of the shipped catalogue, created as GameHandler.InitLevel creates it.</summary>
        protected static T Start<T>(string levelName) where T : AdaptationBase
        {
            // A deep copy, so the adaptation's changes never reach the shared catalogue level.
            return Start<T>(GameLevels.Instance.GetLevel(levelName).DeepCopy());
        }

        protected static T Start<T>(GameLevel level) where T : AdaptationBase
        {
            return Assert.IsType<T>(AdaptationBase.CreateAdaptationInstance(level));
        }

        protected static List<string> Names(IEnumerable<TrialItem> items)
        {
            return items.Select(i => i.name).ToList();
        }

        /// <summary>
        /// Answers the trial as a trial game does: the clicked item (the first target, or the first distractor when
        /// wrong) goes to PlayerSelectedAnswer with the targets and distractors on the screen, then the trial ends.
        /// </summary>
        protected static void Answer(AdaptationBase adaptation, Trial trial, TrialResult result)
        {
            List<string> targets = Names(trial.GetTargets());
            List<string> distractors = Names(trial.GetDistractors());
            // A canceled trial selects nothing but is still finished.
            if (result != TrialResult.Canceled)
            {
                bool correct = result == TrialResult.CorrectOnFirst;
                // With no distractors, a wrong answer selects the first target. With no targets,
                // the selection is null.
                string selected = correct || distractors.Count == 0 ? targets.FirstOrDefault() : distractors[0];
                adaptation.PlayerSelectedAnswer(selected, correct, 1f, targets, distractors, 1f);
            }
            adaptation.TrialFinished(result, 1);
        }

        /// <summary>
        /// Plays the level as BaseTrialBehaviour does: a new trial while the adaptation has trials left, answered by
        /// the given results in turn (the last one repeats); stops when the adaptation gives no trial. Returns the trials.
        /// </summary>
        protected static List<Trial> Play(AdaptationBase adaptation, params TrialResult[] results)
        {
            var trials = new List<Trial>();
            // If no trials are counted at the start, the loop runs until GetNextTrial returns
            // null, within the 100-trial cap.
            bool counted = adaptation.GetTrialsLeft(true) > 0;
            while (!counted || adaptation.GetTrialsLeft(true) > 0)
            {
                Assert.True(trials.Count < 100, "the level does not end");
                Trial trial = adaptation.GetNextTrial();
                if (trial == null) break;
                trials.Add(trial);
                // Trial n uses results[min(n, length) - 1]. With 3 results, trial 5 uses
                // results[2]. An empty results array throws here.
                Answer(adaptation, trial, results[Math.Min(trials.Count, results.Length) - 1]);
            }
            return trials;
        }

        protected const TrialResult Right = TrialResult.CorrectOnFirst;
        protected const TrialResult Wrong = TrialResult.Wrong;
        protected const TrialResult Cancel = TrialResult.Canceled;
    }
}
