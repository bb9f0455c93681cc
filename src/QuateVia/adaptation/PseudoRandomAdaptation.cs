/*
 * Runs a level in which the target is drawn from a queue of shuffled rounds over all items and the
 * number of items shown follows the player's answers. SetupAdaptation reads the parameters,
 * SetContent loads the items and the trial count, GetNextTrialInternal builds each trial, and
 * TrialFinished changes itemCount and trialsLeft from the result. A cancelled trial is replayed
 * from previousTrial with its items reshuffled, leaving the queue, item count and trial count
 * unchanged. Callers always receive a clone, and the stored trial is kept for replay.
 */
using System.Collections.Generic;
using QuateVia.ingame;
using UnityEngine;

namespace QuateVia.adaptation
{
    /// <summary>
    /// Asks every item of the level as the target equally often (itemOccurs rounds of all items in shuffled order,
    /// not the same target twice in a row), with other items of the level as distractors. The number of items on the screen starts
    /// at minItems, grows by one after increaseItemsNeededCount correct answers in a row and shrinks after a wrong answer.
    /// With itemCountMultiplier above 1 every chosen item is shown that many times (all copies of the target are targets).
    /// </summary>
    public class PseudoRandomAdaptation : AdaptationBase
    {
        public enum AdaptationParams
        {
            [Template(typeof(int))]
            itemOccurs,
            [Template(typeof(int))]
            increaseItemsNeededCount
        }

        /// <summary>
        /// All items of the current content. Both the target queue and the distractors are drawn
        /// from this list.
        /// </summary>
        protected List<TrialItem> items;
        protected int trialsLeft;
        protected Trial previousTrial;
        protected bool repeatPreviousTrial;

        protected List<TrialItem> targetQueue = new List<TrialItem>();
        /// <summary>
        /// Target of the last new trial. NextTarget reads it when refilling the queue so that a new
        /// round does not start with the same item.
        /// </summary>
        protected TrialItem previousTarget;
        private int itemOccurs = 1;
        private int increaseItemsNeededCount = 2;
        private int itemCount;
        private int correctInRow;

        public PseudoRandomAdaptation()
        {
        }

        public override void SetupAdaptation()
        {
            // itemOccurs is at least 1, so a queue refill always adds at least one round while
            // there are items.
            itemOccurs = Mathf.Max(1, levelSettings.adaptationSettings.GetAdaptationParam(AdaptationParams.itemOccurs, itemOccurs));
            increaseItemsNeededCount = levelSettings.adaptationSettings.GetAdaptationParam(AdaptationParams.increaseItemsNeededCount, increaseItemsNeededCount);
            // itemMultiplier is at least 1, so the target is added to each trial at least once.
            itemMultiplier = Mathf.Max(1, levelSettings.adaptationSettings.itemCountMultiplier);
            // itemCount is the wanted number of items on screen, target included. It starts at
            // minItems and is clamped to the real item count when a trial is built.
            itemCount = levelSettings.adaptationSettings.minItems;
            correctInRow = 0;
            repeatPreviousTrial = false;
            previousTrial = null;
            previousTarget = null;
        }

        public override void SetContent(IList<string> content)
        {
            items = new List<TrialItem>(ParseItemList(content));
            // Targets left from earlier content are dropped, so only the new items are asked.
            targetQueue.Clear();
            trialsLeft = levelSettings.adaptationSettings.trialCount;
            if (trialsLeft <= 0)
            {
                // With no trialCount set, the level lasts exactly as many rounds as itemOccurs.
                // For example, 6 items with itemOccurs 2 give 12 trials, each item twice.
                trialsLeft = items.Count * itemOccurs;
            }
        }

        public override int GetTrialsLeft(bool includePracticeTrials = true)
        {
            // With practice trials included, the raw count is returned. Otherwise the base class
            // decides how many are left.
            return includePracticeTrials ? trialsLeft : TrialsLeft(trialsLeft, false);
        }

        public override Trial GetNextTrialInternal()
        {
            // The replay path runs before the trialsLeft check, so a cancelled last trial is still
            // shown again.
            if (repeatPreviousTrial && previousTrial != null)
            {
                repeatPreviousTrial = false;
                Trial repeat = previousTrial.Clone();
                repeat.Items.Shuffle();
                return repeat;
            }
            if (trialsLeft <= 0 || items.Count == 0)
            {
                return null;
            }

            TrialItem target = NextTarget();
            previousTarget = target;

            // Example: itemCount 5, 4 items, maxDistractors 2 gives Clamp(5, 1, 4) = 4, then
            // Min(4, 3) = 3, which is the target plus 2 distractors.
            int count = Mathf.Clamp(itemCount, 1, items.Count);
            if (maxDistractors > 0)
            {
                count = Mathf.Min(count, maxDistractors + 1);
            }
            List<TrialItem> distractors = new List<TrialItem>();
            // Items with the same name as the target, ignoring case, are left out as well, so the
            // list can be shorter than count - 1. The loop below then adds only as many as there
            // are.
            for (int i = 0; i < items.Count; i++)
            {
                if (items[i] != target && !items[i].name.EqualsIgnoreCase(target.name))
                {
                    distractors.Add(items[i]);
                }
            }
            // The distractors are shuffled once per trial, so every copy made by the multiplier
            // uses the same ones. Multiplier 2 with count 3 gives target, d0, d1 twice, six items
            // in all.
            distractors.Shuffle();

            Trial trial = new Trial();
            // The target is cloned, so marking it and initializing its sound leave the entry in
            // items unchanged.
            TrialItem targetItem = target.Clone();
            targetItem.isTarget = true;
            targetItem.InitItemSound(true);
            for (int m = 0; m < itemMultiplier; m++)
            {
                trial.AddItem(targetItem.Clone());
                for (int i = 0; i < count - 1 && i < distractors.Count; i++)
                {
                    TrialItem distractor = distractors[i].Clone();
                    distractor.isTarget = false;
                    trial.AddItem(distractor);
                }
            }
            // Shuffling after all copies are added keeps the targets from always coming first.
            trial.Items.Shuffle();
            trial.IsMultipleChoice = itemMultiplier > 1;
            trial.ItemCase = GetItemCase();
            if (targetItem.HasItemSound)
            {
                trial.AddSoundInstruction(targetItem.ItemSounds);
            }

            previousTrial = trial;
            return trial.Clone();
        }

        /// <summary>
        /// The next target from the queue; the queue is refilled, when empty, with itemOccurs rounds of every item
        /// in shuffled order, no round starting with the target before it.
        /// </summary>
        private TrialItem NextTarget()
        {
            if (targetQueue.Count == 0)
            {
                TrialItem last = previousTarget;
                for (int n = 0; n < itemOccurs; n++)
                {
                    List<TrialItem> round = new List<TrialItem>(items);
                    round.Shuffle();
                    // The first item is swapped with the last when it equals the target before it.
                    // Example: last A, round [A, B, C] becomes [C, B, A]. With a single item no
                    // swap is possible, and it repeats.
                    if (round.Count > 1 && round[0] == last)
                    {
                        round[0] = round[round.Count - 1];
                        round[round.Count - 1] = last;
                    }
                    targetQueue.AddRange(round);
                    // Consecutive rounds within one refill are chained, so a round also does not
                    // start with the item that ended the round before it.
                    last = round[round.Count - 1];
                }
            }
            TrialItem target = targetQueue[0];
            targetQueue.RemoveAt(0);
            return target;
        }

        public override void TrialFinished(TrialResult trialResult, int answerClickedTimes)
        {
            // A cancelled trial changes neither the streak, the item count nor trialsLeft.
            if (trialResult == TrialResult.Canceled)
            {
                repeatPreviousTrial = true;
                return;
            }

            if (trialResult == TrialResult.CorrectOnFirst)
            {
                correctInRow++;
                // An increaseItemsNeededCount of 0 or less turns growth off. Example: need 2,
                // itemCount 3, maxItems 4: two first-try answers give 4, and two more leave it at
                // 4.
                if (increaseItemsNeededCount > 0 && correctInRow >= increaseItemsNeededCount)
                {
                    itemCount = Mathf.Min(itemCount + 1, levelSettings.adaptationSettings.maxItems);
                    correctInRow = 0;
                }
            }
            else if (trialResult == TrialResult.Wrong)
            {
                // A wrong answer breaks the streak and removes one item, but never goes below
                // minItems. Any other non-cancelled result leaves both unchanged.
                correctInRow = 0;
                itemCount = Mathf.Max(itemCount - 1, levelSettings.adaptationSettings.minItems);
            }

            // A trial counts toward the end only when it was correct on the first try, unless
            // every result is set to count. trialsLeft never drops below 0 here.
            if (trialsLeft > 0 && (trialResult == TrialResult.CorrectOnFirst || !levelSettings.adaptationSettings.CountOnlyCorrectTrialsForLevelEnding))
            {
                trialsLeft--;
            }
        }
    }
}
