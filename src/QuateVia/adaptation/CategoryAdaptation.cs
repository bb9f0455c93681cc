/*
 * Runs category-sorting trials. SetContent parses each '|'-separated content line into a Category,
 * and every category flagged as a target is queued itemOccurs times in targetCategories, which
 * also serves as the trial counter. GetNextTrialInternal draws a random queued category, keeps its
 * index in previousIndex, and builds a multiple-choice trial from up to targetCount of its own
 * items plus up to distractorCount items from the categories it names as distractors.
 * TrialFinished then drops that queue entry unless the trial was canceled. SetupAdaptation must
 * run before SetContent, or the queue is built with the default itemOccurs of 1.
 */
using QuateVia.ingame;
using QuateVia.stringutils;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace QuateVia.adaptation {
    public class CategoryAdaptation : AdaptationBase {

        /// <summary>
        /// One parsed content line: targets hold the items that belong to the category, and
        /// distractorCategories hold the names of other categories whose items are offered as wrong
        /// choices.
        /// </summary>
        class Category {
            public bool isTargetCategory = false;
            public string categoryName;
            public string instructionText;
            public string instructionSoundName;
            public List<TrialItem> targets = new List<TrialItem>();
            public List<string> distractorCategories = new List<string>();
        }

        public enum AdaptationParams {
            [Template(typeof(int))]
            itemOccurs,
            [Template(typeof(int))]
            targetCount,
            [Template(typeof(int))]
            distractorCount,
        }

        private List<Category> categories;
        private List<Category> targetCategories;
        /// <summary>
        /// These starting values are passed to GetAdaptationParam as defaults in SetupAdaptation.
        /// </summary>
        private int itemOccurs = 1;
        private int targetCount = 3;
        private int distractorCount = 6;
        /// <summary>
        /// Index into targetCategories of the category in play; -1 means none is chosen, so the
        /// next GetNextTrialInternal call draws a new one.
        /// </summary>
        private int previousIndex = -1;


        public CategoryAdaptation()
            : base() { }

        public override void SetupAdaptation() {
            itemOccurs = levelSettings.adaptationSettings.GetAdaptationParam(AdaptationParams.itemOccurs, itemOccurs);
            targetCount = levelSettings.adaptationSettings.GetAdaptationParam(AdaptationParams.targetCount, targetCount);
            distractorCount = levelSettings.adaptationSettings.GetAdaptationParam(AdaptationParams.distractorCount, distractorCount);
        }

        public override void SetContent(IList<string> content) {
            categories = new List<Category>();
            targetCategories = new List<Category>();
            foreach(string line in content) {
                Category category = ParseCategory(line);
                categories.Add(category);
                if(category.isTargetCategory) {
                    // A target category is queued itemOccurs times; for example, with itemOccurs 2
                    // and two lines flagged "1" the queue holds four entries, so GetTrialsLeft
                    // starts at four.
                    for(int i = 0; i < itemOccurs; i++) {
                        targetCategories.Add(category);
                    }
                }
            }
        }

        /// <summary>
        /// Fields come in a fixed order: target flag ("1" makes it a target category), name, item
        /// list, instruction text, and distractor category names. A line with fewer than five '|'
        /// fields makes parts[index++] throw IndexOutOfRangeException.
        /// </summary>
        private Category ParseCategory(string line) {
            string[] parts = line.Split('|');
            Category category = new Category();
            int index = 0;

            string isTargetCategoryStr = parts[index++].Trim();
            category.isTargetCategory = isTargetCategoryStr == "1";

            category.categoryName = parts[index++].Trim();

            isTargetCategoryStr = parts[index++].Trim();
            string[] targetItems = StringParser.SplitString(isTargetCategoryStr);
            foreach(string targetItem in targetItems) {
                TrialItem trialItem = new TrialItem(targetItem, targetItem);
                category.targets.Add(trialItem);
            }

            category.instructionText = parts[index++].Trim();
            // An optional sound list in square brackets may follow the text; for example, "Pick
            // the fruits [fruit]" gives the sound name "fruit" and the text "Pick the fruits". A
            // bracket at position 0 is left in the text because the check is > 0.
            int openBracket = category.instructionText.IndexOf('[');
            if(openBracket > 0) {
                int closeBracket = category.instructionText.IndexOf(']');
                category.instructionSoundName = category.instructionText.Substring(openBracket + 1, closeBracket - openBracket - 1).Trim();
                category.instructionText = category.instructionText.Substring(0, openBracket).Trim(); ;
            }

            isTargetCategoryStr = parts[index++].Trim();
            category.distractorCategories = new List<string>(StringParser.SplitString(isTargetCategoryStr));
            return category;
        }

        public override int GetTrialsLeft(bool includePracticeTrials = true) {
            return this.targetCategories.Count;
        }

        public override Trial GetNextTrialInternal() {
            // A new category is drawn only when none is pending; after a canceled trial
            // previousIndex is kept, so the same category is offered again.
            if(previousIndex < 0) {
                previousIndex = UnityEngine.Random.Range(0, targetCategories.Count);
            }

            Category category = targetCategories[previousIndex];

            Trial trial = new Trial();
            trial.IsMultipleChoice = true;
            // Each name from the bracket list becomes its own single-sound instruction, added in
            // list order.
            if(category.instructionSoundName != null) {
                string[] sounds = StringParser.SplitString(category.instructionSoundName);
                foreach(string soundName in sounds) {
                    sound.RandomSound randomSound = new sound.RandomSound(new string[] { soundName });
                    trial.AddSoundInstruction(randomSound);
                }
            }
            trial.TextInstruction = category.instructionText;

            List<TrialItem> trialItems = new List<TrialItem>();
            // Shuffling a copy picks a random subset of up to targetCount items without reordering
            // the category's stored list. The target flag is set on the Clone result rather than
            // on the stored entry.
            List<TrialItem> list = new List<TrialItem>(category.targets);
            list.Shuffle<TrialItem>();
            for(int i = 0; i < targetCount && i < list.Count; i++) {
                TrialItem targetItem = list[i].Clone();
                targetItem.isTarget = true;
                trialItems.Add(targetItem);
            }

            list = GetDistractors(category);
            list.Shuffle<TrialItem>();
            for(int i = 0; i < distractorCount && i < list.Count; i++) {
                trialItems.Add(list[i]);
            }
            // The final shuffle mixes targets and distractors so the targets do not always come
            // first.
            trialItems.Shuffle<TrialItem>();

            trial.AddItems(trialItems);

            return trial;
        }

        /// <summary>
        /// Pools every item of each named distractor category and marks each one as a non-target.
        /// Names are matched exactly against categoryName through GetCategory.
        /// </summary>
        private List<TrialItem> GetDistractors(Category category) {
            List<TrialItem> allItems = new List<TrialItem>();
            foreach(string distractorCategoryName in category.distractorCategories) {
                Category distractorCategory = GetCategory(distractorCategoryName);
                for(int i = 0; i < distractorCategory.targets.Count; i++) {
                    TrialItem trialItem = distractorCategory.targets[i].Clone();
                    trialItem.isTarget = false;
                    allItems.Add(trialItem);
                }
            }
            return allItems;
        }

        private Category GetCategory(string catName) {
            for(int i = 0; i < categories.Count; i++) {
                if(categories[i].categoryName == catName) {
                    return categories[i];
                }
            }
            return null;
        }

        /// <summary>
        /// Any finished result, right or wrong, removes the queued entry and resets previousIndex,
        /// which lowers GetTrialsLeft by one. Canceled trials leave both unchanged.
        /// </summary>
        public override void TrialFinished(TrialResult trialResult, int answerClickedTimes) {
            if(trialResult != QuateVia.ingame.TrialResult.Canceled) {
                this.targetCategories.RemoveAt(previousIndex);
                previousIndex = -1;
            }
        }

    }
}
