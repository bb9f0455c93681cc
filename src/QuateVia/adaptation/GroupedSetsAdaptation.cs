/*
 * Serves a level's trials from predefined groups of items, one group per trial, with optional
 * repetition and shuffling of the groups and of the items inside each group. SetContent builds the
 * queue of groups and makes sure each has a target. GetNextTrialInternal takes groups off the
 * front of that queue. TrialFinished feeds each answer back, so that a canceled or failed practice
 * trial can be replayed and the optional correct-answer requirement can stop the level early.
 * SetupAdaptation has to run before SetContent, because SetContent uses the seed and the
 * noItemSounds setting that SetupAdaptation reads.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

using QuateVia.adaptation.generaldimension;
using QuateVia.ingame;

namespace QuateVia.adaptation
{
    public class GroupedSetsAdaptation : AdaptationBase
    {
        /// <summary>
        /// Queue of item groups still to be shown, and the front entry is removed for each new
        /// trial. After SetContent repeats groups, several entries can reference the same list.
        /// </summary>
        private List<List<TrialItem>> groupedSets;
        /// <summary>
        /// A value of -1 means the count is not tracked, so GetTrialsLeft counts the remaining
        /// groups instead; the increments and decrements in TrialFinished only act on a
        /// non-negative value.
        /// </summary>
        private int trialsLeft;

        private bool fixedOrderItems;

        private bool requireCorrectAnswerGroup;
        /// <summary>
        /// Filled from the "required/size" parameter. The counter counts non-practice answers since
        /// the last fixed group check, and correctAnswersGiven counts the first-try correct ones
        /// among them.
        /// </summary>
        private int requireCorrectAnswerGroupSize;
        private int requireCorrectAnswerGroupRequired;
        private int requireCorrectAnswerGroupCounter;
        private bool useContinuousCorrectAnswerGroupCheck;
        private int correctAnswersGiven;
        private int wrongAnswersGiven;
        private bool notEnoughCorrectAnswers;
        /// <summary>
        /// Every non-practice result in order, true when the answer was correct on the first try;
        /// the continuous check reads its tail.
        /// </summary>
        private List<bool> lastAnswerResults;

        private bool repeatFailedPracticeTrials;

        /// <summary>
        /// Last newly built trial, which is cloned into forcedNextTrial when it has to be replayed.
        /// </summary>
        private Trial previousTrial;
        private Trial forcedNextTrial;

        private System.Random random;

        private bool noItemSounds;

        /// <summary>
        /// Keys that SetupAdaptation and SetContent look up in levelSettings.adaptationSettings.
        /// </summary>
        public enum AdaptationParams
        {
            [Template(typeof(bool))]
            fixedOrder,
            [Template(typeof(bool))]
            fixedOrderItems,
            [Template(typeof(bool))]
            repeatFailedPracticeTrials,
            [Template(typeof(int))]
            itemOccurs,
            [Template(typeof(string))]
            requireCorrectAnswerGroupSize,
            [Template(typeof(string))]
            randomSeed,
            [Template(typeof(bool))]
            useContinuousCorrectAnswerGroupCheck,
            [Template(typeof(bool))]
            noItemSounds
        }

        public GroupedSetsAdaptation()
        {
        }

        public override void SetupAdaptation()
        {
            lastAnswerResults = new List<bool>();
            requireCorrectAnswerGroupCounter = 0;
            correctAnswersGiven = 0;
            wrongAnswersGiven = 0;
            trialsLeft = -1;

            fixedOrderItems = levelSettings.adaptationSettings.GetAdaptationParam<bool>(AdaptationParams.fixedOrderItems, false);

            repeatFailedPracticeTrials = levelSettings.adaptationSettings.GetAdaptationParam<bool>(AdaptationParams.repeatFailedPracticeTrials, false);

            noItemSounds=levelSettings.adaptationSettings.GetAdaptationParam<bool>(AdaptationParams.noItemSounds, noItemSounds);

            // Format "required/size": for example "3/5" means at least 3 of each 5 non-practice
            // answers must be correct on the first try.
            string requireCorrectAnswerGroupSizeParam = levelSettings.adaptationSettings.GetAdaptationParam<string>(AdaptationParams.requireCorrectAnswerGroupSize, string.Empty);

            if(!string.IsNullOrEmpty(requireCorrectAnswerGroupSizeParam)) {
                requireCorrectAnswerGroup = true;
                string[] splittedParams = requireCorrectAnswerGroupSizeParam.Split('/');

                requireCorrectAnswerGroupRequired = int.Parse(splittedParams[0]);
                requireCorrectAnswerGroupSize =  int.Parse(splittedParams[1]);

                useContinuousCorrectAnswerGroupCheck = levelSettings.adaptationSettings.GetAdaptationParam<bool>(AdaptationParams.useContinuousCorrectAnswerGroupCheck, useContinuousCorrectAnswerGroupCheck);
            }
            else
            {
                requireCorrectAnswerGroup = false;
            }

            // With the default seed of 0, random stays null, so target picks in SetContent fall
            // back to RandRange and Shuffle receives null.
            int randomSeedParam = levelSettings.adaptationSettings.GetAdaptationParam<int>(AdaptationParams.randomSeed, 0);
            if(randomSeedParam != 0) {
                this.random = new System.Random(randomSeedParam);
            }
        }

        public override void TrialFinished(TrialResult trialResult, int answerClickedTimes)
        {
            // A canceled trial is queued again as a copy and counts toward nothing: no result is
            // recorded and trialsLeft is unchanged.
            if(trialResult == TrialResult.Canceled) {
                forcedNextTrial = previousTrial.Clone();
                return;
            }

            if(repeatFailedPracticeTrials) {
                // A practice trial not answered correctly on the first try is replayed. When
                // trialsLeft is tracked, it is raised here so the decrement below leaves it
                // unchanged.
                if(activeTrial.practiceTrial && trialResult != TrialResult.CorrectOnFirst) {
                    forcedNextTrial = previousTrial.Clone();
                    if(trialsLeft >= 0)
                        trialsLeft++;
                }
            }

            if(!activeTrial.practiceTrial) {
                lastAnswerResults.Add(trialResult == TrialResult.CorrectOnFirst);

                if(trialResult == TrialResult.CorrectOnFirst)
                    correctAnswersGiven++;
                else
                    wrongAnswersGiven++;

                requireCorrectAnswerGroupCounter++;
            }

            if (trialsLeft > 0)
                trialsLeft--;
        }

        public override int GetTrialsLeft(bool includePracticeTrials = true)
        {
            if(trialsLeft >= 0)
                return trialsLeft;
            
            // Every remaining group counts as one trial. Excluding practice, the configured number
            // of opening practice trials is subtracted and the result is clamped at 0, so 3 groups
            // with 5 practice trials give 0.
            if(includePracticeTrials)
                return groupedSets.Count;
            else
            {
                int practiceTrialsInBeginning = levelSettings.adaptationSettings.practiceTrialsInBeginning;
                return Mathf.Max(0, groupedSets.Count - practiceTrialsInBeginning);
            }
        }

        public override Trial GetNextTrialInternal()
        {
            // A replay skips the end-of-content and correct-answer checks, so it is served even
            // when no groups remain. A replayed practice trial also lowers trialsShown.
            if(forcedNextTrial != null)
            {
                if(forcedNextTrial.practiceTrial)
                    trialsShown--;

                Trial retVal = forcedNextTrial;
                forcedNextTrial = null;
                return retVal;
            }

            if (groupedSets.Count <= 0 || trialsLeft == 0)
                return null;

            if(requireCorrectAnswerGroup) {

                notEnoughCorrectAnswers = false;

                // The continuous check looks at the last size results, or all of them if there are
                // fewer. With "3/5", two wrong answers are allowed, so the results T,F,T,F,F fail
                // at the third wrong answer.
                if(useContinuousCorrectAnswerGroupCheck && lastAnswerResults.Count > 0) {
                    //count from the tail of the last answer results
                    int wrongAnswerCount = 0;
                    int allowedWrongAnswerCount = requireCorrectAnswerGroupSize - requireCorrectAnswerGroupRequired;

                    for(int i = Mathf.Max(0, lastAnswerResults.Count - requireCorrectAnswerGroupSize); i < lastAnswerResults.Count; ++i) {
                        if(!lastAnswerResults[i]) {
                            wrongAnswerCount++;
                            if(wrongAnswerCount > allowedWrongAnswerCount) {
                                notEnoughCorrectAnswers = true;
                                break;
                            }
                        }
                    }
                }
                else if(requireCorrectAnswerGroupCounter >= requireCorrectAnswerGroupSize) { //fixed group check
                    notEnoughCorrectAnswers = correctAnswersGiven < requireCorrectAnswerGroupRequired;
                    requireCorrectAnswerGroupCounter = 0;
                    correctAnswersGiven = 0;
                }

                // Returns null instead of a trial and leaves IsLevelPassed false.
                if(notEnoughCorrectAnswers) {
                    return null;
                }
            }

            Trial newTrial = new Trial();

            // The group is removed from the queue. Shuffling it below reorders the list in place,
            // so repeated entries of the same group also see the new order.
            List<TrialItem> currentSet = groupedSets[0];
            groupedSets.RemoveAt(0);

            if(!fixedOrderItems)
                currentSet.Shuffle(random);

            newTrial.AddItems(currentSet);
            newTrial.ItemCase = GetItemCase();

            // More than one target makes the trial multiple choice, and only the first target's
            // sounds become the spoken instruction.
            List<TrialItem> targetList = newTrial.GetTargets(null);

            if(targetList.Count > 0)
            {
                newTrial.IsMultipleChoice = targetList.Count > 1;

                if(targetList[0].HasItemSound)
                    newTrial.AddSoundInstruction(targetList[0].ItemSounds);
            }

            previousTrial = newTrial;

            return newTrial;
        }

        public override void SetContent(IList<string> content)
        {
            this.groupedSets = ParseGroupedSets(content);

            for(int i = 0; i < this.groupedSets.Count; i++) {
                List<TrialItem> set = this.groupedSets[i];
                // An empty group is only logged; it stays in the queue.
                if(set.Count == 0) {
                    Debug.LogError("no items in group for level " + this.level.FullName);
                    continue;
                }

                bool foundTarget = false;
                for(int j=0; j< set.Count;j++) {
                    TrialItem cItem = set[j];
                    if(cItem.isTarget) {
                        foundTarget = true;

                        if(!noItemSounds)
                            cItem.InitItemSound(true);
                    }
                }
                // Without a marked target, one item is picked at random to become the target.
                if(!foundTarget) {
                    if(this.random!=null)
                        set[this.random.Next(set.Count)].isTarget = true;
                    else
                        set[RandRange.RandInt(0,set.Count)].isTarget = true;
                }
            }

            int itemOccurs = levelSettings.adaptationSettings.GetAdaptationParam<int>(AdaptationParams.itemOccurs, 1);

            if(itemOccurs > 1)
            {
                // Shallow copy: the repeats reference the same group lists and items. For example,
                // 4 groups with itemOccurs 3 give 12 entries.
                List<List<TrialItem>> groupedSetsTemp = new List<List<TrialItem>>(groupedSets);

                for(int i = 1; i < itemOccurs; i++)
                {
                    groupedSets.AddRange(groupedSetsTemp);
                }
            }

            bool fixedOrder = levelSettings.adaptationSettings.GetAdaptationParam<bool>(AdaptationParams.fixedOrder, false);
            if(!fixedOrder)
            {
                groupedSets.Shuffle(random);
            }
        }


        public override bool IsLevelPassed()
        {
            // True unless the latest correct-answer check failed; the flag is cleared at the start
            // of each check.
            return !notEnoughCorrectAnswers;
        }
       
    }

}
