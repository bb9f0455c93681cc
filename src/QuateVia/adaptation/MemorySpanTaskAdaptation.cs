/*
 * Runs a memory span task. Each trial plays a beep, then the sounds of a growing number of
 * randomly chosen items, then another beep, and marks those items with the order in which they
 * must be answered. SetupAdaptation resets the counters and reads the settings, and SetContent
 * loads the items. GetNextTrialInternal builds up to ten trials, counting them down as it goes.
 * TrialFinished can end the level early by zeroing trialsLeft after too many errors within a pair
 * of scored trials.
 */
using System;
using System.Collections.Generic;
using QuateVia.ingame;
using QuateVia.sound;
using UnityEngine;

namespace QuateVia.adaptation
{
    public class MemorySpanTaskAdaptation : AdaptationBase
    {
        public enum AdaptationParams : int
        {
            [TemplateAttribute(typeof(bool))]
            backwards,
            [TemplateAttribute(typeof(bool))]
            fixedOrderItems,
            [TemplateAttribute(typeof(int))]
            maxWrongAnswers
        }

        /// <summary>
        /// Upper bound on trials per level. With ten trials the span grows from 2 items on the
        /// first trial to 6 on the last two.
        /// </summary>
        const int maxTrials = 10;

        IList<TrialItem> allItems;
        int trialsLeft;

        /// <summary>
        /// Counts scored trials in pairs. When it reaches 2, both it and errorCounter are reset, so
        /// errors are compared with the limit only within one pair.
        /// </summary>
        int twoCounter;
        int errorCounter;

        private bool backwards = true;
        private bool fixedOrderItems = true;
        private int maxWrongAnswersLimit = 2;

        QuateVia.sound.RandomSound instructionsEndedAudioClip;
        private int passedTrialCounter;
        private int playedTrialCounter;
        private System.Random rand;

        public MemorySpanTaskAdaptation() : base()
        {            
        }

        public override void SetupAdaptation()
        {
            passedTrialCounter = 0;
            playedTrialCounter = 0;
            errorCounter = 0;
            twoCounter = 0;
            trialsLeft = maxTrials;

            instructionsEndedAudioClip = TrialItem.FindItemSound("piip.ogg", "sound/effects/");

            backwards = levelSettings.adaptationSettings.GetAdaptationParam<bool>(AdaptationParams.backwards, backwards);
            fixedOrderItems = levelSettings.adaptationSettings.GetAdaptationParam<bool>(AdaptationParams.fixedOrderItems, fixedOrderItems);
            maxWrongAnswersLimit = levelSettings.adaptationSettings.GetAdaptationParam<int>(AdaptationParams.maxWrongAnswers, maxWrongAnswersLimit);
            // A fixed seed makes the item picks and shuffles repeat in the same sequence after
            // every setup.
            rand = new System.Random(100);
        }

        public override Trial GetNextTrialInternal()
        {
            if (allItems.Count == 0)
            {
                return null;
            }
            if (trialsLeft <= 0)
            {
                // no trials left -> no next trial
                return null;
            }

            Trial trial = new Trial();
            trial.AddSoundInstruction(instructionsEndedAudioClip);
            List<TrialItemWithOrder> inactiveItems = new List<TrialItemWithOrder>(allItems.Count);
            // Walking backwards adds the items to the trial in reverse of their content order, and
            // every item starts inactive.
            for (int i = allItems.Count - 1; i >= 0; i--)
            {
                var item = new TrialItemWithOrder(allItems[i]);

                // Pictures are never used here..but could be introduced with template loading
                if (!String.IsNullOrEmpty(item.Image))
                {
                    item.itemType = ItemType.TEXT;
                }

                item.correctOrder = -1; // inactive by default
                inactiveItems.Add(item);
                trial.AddItem(item);
            }            

            // The span grows by one every two trials. With 10 left it is 2 + 0/2 = 2, with 9 left
            // 2 + 1/2 = 2, with 8 left 3, and with 1 left 2 + 9/2 = 6. The loop also stops early
            // if there are fewer items than the span.
            int activeItemsCount = 2 + (maxTrials - trialsLeft) / 2;
            for (int i = 0; inactiveItems.Count > 0 && i < activeItemsCount; i++)
            {
                int index = rand.Next(inactiveItems.Count);
                var newActiveItem = inactiveItems[index];

                inactiveItems.RemoveAt(index);

                // Backwards, the first item heard gets the highest order. With 3 active, picks 0,
                // 1 and 2 get orders 2, 1 and 0, so the last sound heard is answered first. Sounds
                // are queued in pick order.
                newActiveItem.correctOrder = backwards ? activeItemsCount - i - 1 : i;
                trial.AddSoundInstruction(newActiveItem.ItemSounds);
            }

            if (!fixedOrderItems)
            {
                trial.Items.Shuffle(rand);
            }

            trial.AddSoundInstruction(instructionsEndedAudioClip);

            trialsLeft--;
            return trial;
        }

        public override void TrialFinished(TrialResult trialResult, int answerClickedTimes)
        {
            if (trialResult == TrialResult.Canceled)
                return;

            if (!activeTrial.practiceTrial)
            {
                playedTrialCounter++;
                if (trialResult != TrialResult.CorrectOnFirst)
                {
                    errorCounter++;
                    // With the default limit of 2, two failed trials in the same pair end the
                    // level.
                    if (errorCounter == maxWrongAnswersLimit) // trials left set at 0, meaning level is finished when trialsLeft satisfied
                    {
                        trialsLeft = 0;
                    }
                }
                else
                {
                    passedTrialCounter++;
                }

                twoCounter++;

                if (twoCounter == 2)
                {
                    twoCounter = 0;
                    errorCounter = 0;
                }
            }
        }

        public override void SetContent(IList<string> content)
        {
            allItems = ParseItemList(content);
            foreach (TrialItem item in allItems) item.InitItemSound(true);
        }

        /// <summary>
        /// Ignores includePracticeTrials and returns trialsLeft as decremented by each built trial.
        /// </summary>
        public override int GetTrialsLeft(bool includePracticeTrials = true)
        {            
            return trialsLeft;
        }

        /// <summary>
        /// Strictly more than half of the scored trials must pass: 6 of 10 passes, 5 of 10 does
        /// not, and with nothing played 0 &gt; 0 fails.
        /// </summary>
        public override bool IsLevelPassed()
        {
            // an extra condition for passing the level is to have at least 50% of played trials (not counting always 2 practice trials) passed
            return passedTrialCounter > playedTrialCounter * 0.5f;
        }
    }
}
