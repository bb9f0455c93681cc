/*
 * Builds trials by shuffling all items, taking a random number of them and making the first one
 * the target. There is no adaptation: results only count trials down, except that a cancelled
 * trial is replayed unchanged from the stored previousTrial.
 */
using System.Collections.Generic;
using QuateVia.ingame;
using UnityEngine;

namespace QuateVia.adaptation
{
    /// <summary>
    /// Random trials without adaptation, for trying out levels and game modules: every trial has a random target
    /// and a random number (minItems to maxItems) of other items of the level. trialCount trials, or as many as
    /// there are items when trialCount is not set.
    /// </summary>
    public class RandomTestAdaptation : AdaptationBase
    {
        private List<TrialItem> items;
        private int trialsLeft;
        private Trial previousTrial;
        private bool repeatPreviousTrial;

        public RandomTestAdaptation()
        {
        }

        public override void SetupAdaptation()
        {
            repeatPreviousTrial = false;
        }

        public override void SetContent(IList<string> content)
        {
            items = new List<TrialItem>(ParseItemList(content));
            trialsLeft = levelSettings.adaptationSettings.trialCount;
            if (trialsLeft <= 0)
            {
                // With no trialCount set, there are as many trials as items. Targets are random,
                // though, so an item can be asked more than once or not at all.
                trialsLeft = items.Count;
            }
        }

        public override int GetTrialsLeft(bool includePracticeTrials = true)
        {
            return TrialsLeft(trialsLeft, includePracticeTrials);
        }

        public override Trial GetNextTrialInternal()
        {
            if (repeatPreviousTrial)
            {
                repeatPreviousTrial = false;
                // The replay is not reshuffled, so items keep their positions.
                return previousTrial.Clone();
            }
            if (trialsLeft <= 0 || items.Count == 0)
            {
                return null;
            }

            List<TrialItem> shuffled = new List<TrialItem>(items);
            shuffled.Shuffle();
            // Both bounds are clamped to the number of items, and maxItems is kept at least
            // minItems. Example: minItems 0, maxItems 10 and 4 items give a range of 1 to 4.
            int minItems = Mathf.Clamp(levelSettings.adaptationSettings.minItems, 1, shuffled.Count);
            int maxItems = Mathf.Clamp(levelSettings.adaptationSettings.maxItems, minItems, shuffled.Count);
            int count = RandRange.RandInt(minItems, maxItems + 1);

            Trial trial = new Trial();
            for (int i = 0; i < count; i++)
            {
                TrialItem item = shuffled[i].Clone();
                // Only the first shuffled item is the target and the only one with a sound. The
                // rest serve as distractors.
                item.isTarget = i == 0;
                if (item.isTarget)
                {
                    item.InitItemSound(true);
                }
                trial.AddItem(item);
            }
            // Shuffled again so the target is not always in the first position.
            trial.Items.Shuffle();
            trial.ItemCase = GetItemCase();

            previousTrial = trial;
            return trial.Clone();
        }

        public override void TrialFinished(TrialResult trialResult, int answerClickedTimes)
        {
            if (trialResult == TrialResult.Canceled)
            {
                repeatPreviousTrial = true;
                return;
            }
            // Every result that is not a cancel uses up one trial, correct or not.
            trialsLeft--;
        }
    }
}
