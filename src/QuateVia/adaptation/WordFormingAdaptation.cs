/*
 * Runs word forming levels as a queue of item sets. SetupAdaptation reads the parameters and
 * resets the counters, SetContent fills the queue, and GetNextTrialInternal takes sets from its
 * front. TrialFinished works on previousTrial, so a trial must have been given first; it decides
 * whether the same trial comes again or the set returns to the end of the queue, and passes each
 * counted answer to the group check. A failed group check stops new sets and makes IsLevelPassed
 * false.
 */
using System.Collections.Generic;
using QuateVia.ingame;
using UnityEngine;

namespace QuateVia.adaptation
{
    /// <summary>
    /// Word forming (writing) levels: one trial per grouped set (the word's parts, distractors and the whole word as
    /// the model target), in content order if fixedOrder. A wrong word may be tried again up to tries times; a word
    /// still wrong after that comes again at the end of the level unless dontReplayWrongTrials. With
    /// requireCorrectAnswerGroupSize "k/n" the level stops when fewer than k of n words were right on the first try.
    /// </summary>
    public class WordFormingAdaptation : AdaptationBase
    {
        /// <summary>
        /// Each parameter is read with the value type its Template attribute names; fixedOrder is
        /// read in SetContent, useContinuousCorrectAnswerGroupCheck only when a group size is set.
        /// </summary>
        public enum AdaptationParams
        {
            [Template(typeof(bool))]
            fixedOrder,
            [Template(typeof(int))]
            tries,
            [Template(typeof(bool))]
            playItemSounds,
            [Template(typeof(string))]
            requireCorrectAnswerGroupSize,
            [Template(typeof(bool))]
            dontReplayWrongTrials,
            [Template(typeof(bool))]
            useContinuousCorrectAnswerGroupCheck
        }

        private List<List<TrialItem>> groupedSets;
        private List<TrialItem> currentSet;
        /// <summary>
        /// The trial as first built; it keeps tryCount across retries, while the game only gets
        /// clones of it.
        /// </summary>
        private Trial previousTrial;
        private bool repeatPreviousTrial;

        private int tries = 1;
        private bool playItemSounds;
        private bool dontReplayWrongTrials;

        private bool requireCorrectAnswerGroup;
        private int requireCorrectAnswerGroupSize;
        private int requireCorrectAnswerGroupRequired;
        private int requireCorrectAnswerGroupCounter;
        private bool useContinuousCorrectAnswerGroupCheck;
        private int correctAnswersGiven;
        private bool notEnoughCorrectAnswers;
        /// <summary>
        /// Result of every counted (non-practice) word in answer order; only the continuous check
        /// reads it.
        /// </summary>
        private List<bool> lastAnswerResults = new List<bool>();

        public WordFormingAdaptation()
        {
        }

        public override void SetupAdaptation()
        {
            // A tries value below 1 becomes 1, so each word is shown at least once.
            tries = Mathf.Max(1, levelSettings.adaptationSettings.GetAdaptationParam(AdaptationParams.tries, tries));
            playItemSounds = levelSettings.adaptationSettings.GetAdaptationParam(AdaptationParams.playItemSounds, false);
            dontReplayWrongTrials = levelSettings.adaptationSettings.GetAdaptationParam(AdaptationParams.dontReplayWrongTrials, false);

            string groupSize = levelSettings.adaptationSettings.GetAdaptationParam(AdaptationParams.requireCorrectAnswerGroupSize, string.Empty);
            requireCorrectAnswerGroup = !string.IsNullOrEmpty(groupSize);
            if (requireCorrectAnswerGroup)
            {
                // For "3/5", required becomes 3 and size 5.
                string[] parts = groupSize.Split('/');
                requireCorrectAnswerGroupRequired = int.Parse(parts[0]);
                requireCorrectAnswerGroupSize = int.Parse(parts[1]);
                useContinuousCorrectAnswerGroupCheck = levelSettings.adaptationSettings.GetAdaptationParam(AdaptationParams.useContinuousCorrectAnswerGroupCheck, false);
            }
            requireCorrectAnswerGroupCounter = 0;
            correctAnswersGiven = 0;
            notEnoughCorrectAnswers = false;
            lastAnswerResults.Clear();
            repeatPreviousTrial = false;
        }

        public override void SetContent(IList<string> content)
        {
            groupedSets = ParseGroupedSets(content);
            if (!levelSettings.adaptationSettings.GetAdaptationParam(AdaptationParams.fixedOrder, false))
            {
                groupedSets.Shuffle();
            }
        }

        public override int GetTrialsLeft(bool includePracticeTrials = true)
        {
            // A pending repeat of the previous trial counts as one more trial.
            return TrialsLeft(groupedSets.Count + (repeatPreviousTrial ? 1 : 0), includePracticeTrials);
        }

        public override Trial GetNextTrialInternal()
        {
            if (repeatPreviousTrial)
            {
                repeatPreviousTrial = false;
                // A new clone each time, so changes made to the items of a shown trial do not
                // reach the stored one.
                return previousTrial.Clone();
            }
            // A pending repeat is served before this check, so a retry still comes after the group
            // check has failed.
            if (groupedSets.Count == 0 || notEnoughCorrectAnswers)
            {
                return null;
            }

            currentSet = groupedSets[0];
            groupedSets.RemoveAt(0);

            Trial trial = new Trial();
            for (int i = 0; i < currentSet.Count; i++)
            {
                // Items are cloned so that the set itself stays unchanged when it is queued again.
                TrialItem item = currentSet[i].Clone();
                if (playItemSounds)
                {
                    item.InitItemSound(true);
                }
                trial.AddItem(item);
            }
            trial.ItemCase = GetItemCase();
            trial.tryCount = 1;
            TrialItem target = trial.firstTarget;
            if (playItemSounds && target != null && target.HasItemSound)
            {
                trial.AddSoundInstruction(target.ItemSounds);
            }

            previousTrial = trial;
            return trial.Clone();
        }

        public override void TrialFinished(TrialResult trialResult, int answerClickedTimes)
        {
            if (trialResult == TrialResult.Canceled)
            {
                // A canceled trial is shown again without using up a try or being counted.
                repeatPreviousTrial = true;
                return;
            }

            // With tries 3, wrong answers on tries 1 and 2 raise tryCount to 2 and 3 and repeat
            // the trial; a wrong answer on try 3 falls through and is counted.
            if (trialResult != TrialResult.CorrectOnFirst && previousTrial.tryCount < tries)
            {
                previousTrial.tryCount++;
                repeatPreviousTrial = true;
                return;
            }

            // A word solved only on a retry counts as wrong for the group check.
            bool correct = trialResult == TrialResult.CorrectOnFirst && previousTrial.tryCount == 1;
            if (!activeTrial.practiceTrial)
            {
                lastAnswerResults.Add(correct);
                requireCorrectAnswerGroupCounter++;
                if (correct)
                {
                    correctAnswersGiven++;
                }
                CheckCorrectAnswerGroup();
            }

            // A word solved on a retry is not queued again, as only results other than
            // CorrectOnFirst are.
            if (trialResult != TrialResult.CorrectOnFirst && !dontReplayWrongTrials)
            {
                groupedSets.Add(currentSet);
            }
        }

        private void CheckCorrectAnswerGroup()
        {
            if (!requireCorrectAnswerGroup)
            {
                return;
            }
            if (useContinuousCorrectAnswerGroupCheck)
            {
                int wrongAnswerCount = 0;
                // The window is the last requireCorrectAnswerGroupSize answers, or all of them
                // while there are fewer.
                for (int i = Mathf.Max(0, lastAnswerResults.Count - requireCorrectAnswerGroupSize); i < lastAnswerResults.Count; i++)
                {
                    if (!lastAnswerResults[i])
                    {
                        wrongAnswerCount++;
                    }
                }
                // With "3/5" the level fails as soon as the last five answers hold three wrong
                // ones, since then three correct is no longer possible.
                notEnoughCorrectAnswers = wrongAnswerCount > requireCorrectAnswerGroupSize - requireCorrectAnswerGroupRequired;
            }
            else if (requireCorrectAnswerGroupCounter >= requireCorrectAnswerGroupSize)
            {
                // Checked block by block: with "3/5", after every five counted words fewer than
                // three correct fails the level, and both counters restart for the next block.
                notEnoughCorrectAnswers = correctAnswersGiven < requireCorrectAnswerGroupRequired;
                requireCorrectAnswerGroupCounter = 0;
                correctAnswersGiven = 0;
            }
        }

        public override bool IsLevelPassed()
        {
            // Without a group size the flag is never set, so the level always passes.
            return !notEnoughCorrectAnswers;
        }
    }
}
