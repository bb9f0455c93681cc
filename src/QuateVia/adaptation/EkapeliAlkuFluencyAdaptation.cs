/*
 * Builds a fixed queue of fluency trials from a list of syllables. SetupAdaptation reads the
 * player's letter case and clears the repeat flag, SetContent builds the deduplicated syllable
 * list and the queue of shuffled rounds, and GetNextTrialInternal takes syllables from the front
 * of the queue and adds other syllables as distractors. A trial reported as canceled to
 * TrialFinished makes the next call return a copy of that trial instead of taking from the queue.
 */
using System;
using System.Collections.Generic;
using QuateVia.ingame;
using UnityEngine;

namespace QuateVia.adaptation
{
    /// <summary>
    /// Reading fluency levels of Ekapeli Alku: every syllable (or word) of the content is asked HowManyTimesToAskSyllable
    /// times in shuffled order, never twice in a row, with other syllables of the level as distractors (maxItems on the
    /// screen). The answer times in the mini logs give the player's reading speed per syllable.
    /// </summary>
    public class EkapeliAlkuFluencyAdaptation : AdaptationBase
    {
        /// <summary>
        /// Number of rounds put in the queue; it is static, so a change affects every instance from
        /// its next SetContent.
        /// </summary>
        public static int HowManyTimesToAskSyllable = 5;

        private List<string> syllables;
        private List<string> queue;
        private ItemCase letterCaseSetting;
        private Trial previousTrial;
        private bool repeatPreviousTrial;

        public EkapeliAlkuFluencyAdaptation()
        {
        }

        public override void SetupAdaptation()
        {
            letterCaseSetting = QuateVia.player.PlayerHandler.CurrentPlayer.progress.GetLetterCase();
            repeatPreviousTrial = false;
        }

        public override void SetContent(IList<string> content)
        {
            syllables = new List<string>();
            foreach (string line in content)
            {
                // Hyphens are removed and duplicates dropped, e.g. lines "ka-la" and "kala" give
                // one syllable "kala".
                string syllable = line.Trim().Replace("-", String.Empty);
                if (syllable.Length > 0 && !syllables.Contains(syllable))
                {
                    syllables.Add(syllable);
                }
            }

            queue = new List<string>();
            for (int i = 0; i < HowManyTimesToAskSyllable; i++)
            {
                List<string> round = new List<string>(syllables);
                round.Shuffle();
                // If a round would start with the syllable that ended the previous round, that
                // syllable moves to the end of the round so it never comes twice in a row; with
                // one syllable this is skipped. E.g. 3 syllables give 5 rounds of 3, 15 trials.
                if (queue.Count > 0 && round.Count > 1 && round[0] == queue[queue.Count - 1])
                {
                    round.RemoveAt(0);
                    round.Add(queue[queue.Count - 1]);
                }
                queue.AddRange(round);
            }
        }

        public override int GetTrialsLeft(bool includePracticeTrials = true)
        {
            // A pending repeat counts as one extra trial on top of the queue.
            return TrialsLeft(queue.Count + (repeatPreviousTrial ? 1 : 0), includePracticeTrials);
        }

        public override Trial GetNextTrialInternal()
        {
            if (repeatPreviousTrial)
            {
                repeatPreviousTrial = false;
                // Hands out a new clone, so the stored trial stays unchanged for a further repeat.
                return previousTrial.Clone();
            }
            if (queue.Count == 0)
            {
                return null;
            }

            string targetText = queue[0];
            queue.RemoveAt(0);

            Trial trial = new Trial();
            string text = HandleCase(targetText, letterCaseSetting);
            TrialItem target = new TrialItem(text, text);
            target.isTarget = true;
            target.SoundFolder = levelSettings.trialSettings.soundFolder;
            target.InitItemSound(true);
            trial.AddItem(target);

            List<string> others = new List<string>(syllables);
            others.Remove(targetText);
            others.Shuffle();
            // maxItems counts the target too, so distractors are maxItems - 1 but at least 1; a
            // positive maxDistractors caps that, and fewer other syllables give fewer. E.g.
            // maxItems 4 and maxDistractors 2 give 2 distractors.
            int distractorCount = Mathf.Max(1, levelSettings.adaptationSettings.maxItems - 1);
            if (maxDistractors > 0)
            {
                distractorCount = Mathf.Min(distractorCount, maxDistractors);
            }
            for (int i = 0; i < distractorCount && i < others.Count; i++)
            {
                string distractor = HandleCase(others[i], letterCaseSetting);
                trial.AddItem(new TrialItem(distractor, distractor));
            }
            // Shuffled after adding, so the target's place among the items varies from trial to
            // trial.
            trial.Items.Shuffle();
            if (target.HasItemSound)
            {
                trial.AddSoundInstruction(target.ItemSounds);
            }

            // The original is kept for a possible repeat and a clone is handed out.
            previousTrial = trial;
            return trial.Clone();
        }

        public override void TrialFinished(TrialResult trialResult, int answerClickedTimes)
        {
            // Only cancellation repeats a trial; any other result moves on to the next queued
            // syllable.
            if (trialResult == TrialResult.Canceled)
            {
                repeatPreviousTrial = true;
            }
        }
    }
}
