/*
 * Builds picture matching trials in which one target item is shown among clones of all other
 * items, until every item has been answered correctly on the first try a set number of times.
 * SetContent parses the content lines into items and zeroes a count per name. SetupAdaptation
 * reads the required count and the player's letter case. GetNextTrialInternal picks the target
 * from items still short of that count, and TrialFinished raises the count of the last target,
 * which the target field carries from one call to the other.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using QuateVia.game;
using QuateVia.ingame;
using QuateVia.sound;

namespace QuateVia.adaptation
{
    public class PictureMatchingAdaptation : AdaptationBase
    {
        public enum AdaptationParams : int
        {
            [TemplateAttribute(typeof(int))]
            correctPerItemNeeded
        }

        protected List<TrialItem> items = new List<TrialItem>();
        /// <summary>
        /// Correct-on-first-try count per item name. Items with the same name share one entry, and
        /// looking up a name that SetContent did not add throws.
        /// </summary>
        protected Dictionary<string, int> correctCounts = new Dictionary<string, int>();

        protected int correctPerItemNeeded = 3;

        private TargetSelector targetSelector = new TargetSelector();
        private System.Random rand = new MersenneTwister();
        private TrialItem target;
        private ItemCase trialItemCase;

        public PictureMatchingAdaptation()
        {
        }

        public override Trial GetNextTrialInternal()
        {
            // Copies the item list. Despite its name, this list ends up holding the items still
            // eligible to be the target.
            List<TrialItem> inactiveItems = new List<TrialItem>(items);

            // Remove items that have been passed enough times
            for (int i = inactiveItems.Count - 1; i >= 0; i--)
            {
                var item = inactiveItems[i];
                if (correctCounts[item.name] >= correctPerItemNeeded)
                    inactiveItems.RemoveAt(i);
            }

            // No items left active, can't make a new trial
            if (inactiveItems.Count <= 0)
                return null;

            Trial result = new Trial();

            // The target is a clone, so setting isTarget and its sound leaves the stored item
            // untouched. It is also kept in the field so TrialFinished can credit it.
            target = targetSelector.GetTarget(inactiveItems, rand).Clone();
            target.InitItemSound(true);
            target.isTarget = true;
            result.AddItem(target);

            // Every other item goes in as a distractor, including ones already mastered. Because
            // items are skipped by name, any duplicates of the target's name are left out too.
            for (int i = 0; i < items.Count; i++)
            {
                if (items[i].name.Equals(target.name))
                    continue;

                result.AddItem(items[i].Clone());
            }

            result.Items.Shuffle();
            return result;
        }

        public override int GetTrialsLeft(bool includePracticeTrials = true)
        {
            // calculate how many trials we have of this level: the correct answers each item still needs
            int trialsLeft = 0;
            foreach (var item in items)
            {
                // Sums what each item still needs. With 3 needed and counts 3, 1, 0 and 2, the
                // result is 0 + 2 + 3 + 1 = 6.
                trialsLeft += Mathf.Max(0, correctPerItemNeeded - correctCounts[item.name]);
            }
            return TrialsLeft(trialsLeft, includePracticeTrials);
        }

        public override void SetContent(IList<string> content)
        {
            correctCounts.Clear();
            items.Clear();
            // The cast holds because the override below returns a List. Null content leaves the
            // list empty.
            if (content != null)
                items = (List<TrialItem>)ParseItemList(content);

            foreach (var item in items)
            {
                correctCounts[item.name] = 0;
            }
        }

        public override void SetupAdaptation()
        {
            correctPerItemNeeded = levelSettings.adaptationSettings.GetAdaptationParam<int>(AdaptationParams.correctPerItemNeeded, correctPerItemNeeded);
            trialItemCase = player.PlayerHandler.CurrentPlayer.progress.GetLetterCase();
        }

        public override void TrialFinished(TrialResult trialResult, int answerClickedTimes)
        {
            if (trialResult == TrialResult.CorrectOnFirst)
            {
                // Only a correct first answer counts toward the target; other results leave the
                // counts unchanged.
                correctCounts[target.name]++;
            }
        }

        protected internal override IList<TrialItem> ParseItemList(IList<string> content)
        {
            if (content == null)
                return null;

            List<TrialItem> result = new List<TrialItem>(content.Count);
            // The case used is whatever SetupAdaptation stored in trialItemCase.
            ItemCase textCase = trialItemCase;
            for (int i = 0; i < content.Count; i++)
            {
                TrialItem item = ParsePictureMatchingItem(content[i], textCase, levelSettings.trialSettings.soundFolder);

                if (item != null)
                    result.Add(item);
            }

            return result;
        }

        private TrialItem ParsePictureMatchingItem(String s, ItemCase itemCase, String soundFolder)
        {
            TrialItem item = null;

            s = s.Trim();

            // Blank lines and lines starting with a semicolon or double slash are treated as
            // comments and yield no item.
            if (s.StartsWith(";") || s.StartsWith("//") || s.Length == 0)
            {
                return null;
            }

            int startIndex = 0;
            int endIndex = -1;

            // A quoted line takes the text up to the next quote, so "ice cream" x gives ice cream.
            // An unquoted line stops at whichever comes first of a space or a tab, so cat followed
            // by a tab and more text gives cat. When no end is found, the rest of the line is
            // used.
            if (s.StartsWith("\""))
            {
                startIndex = 1;
                endIndex = s.IndexOf('"', 1);
            }
            else
            {
                endIndex = s.IndexOf(' ');

                int idx2 = s.IndexOf('\t');
                if (idx2 >= 0 && (endIndex < 0 || idx2 < endIndex))
                {
                    endIndex = idx2;
                }
            }

            if (endIndex < 0)
            {
                endIndex = s.Length;
            }

            String content = s.Substring(startIndex, endIndex - startIndex);

            // Small and Upper force the case; the other cases keep the text as written.
            switch (itemCase)
            {
                case ItemCase.Short:
                case ItemCase.Capital:
                case ItemCase.Both:
                    break;
                case ItemCase.Small:
                    content = content.ToLower();
                    break;
                case ItemCase.Upper:
                    content = content.ToUpper();
                    break;
            }

            var itemType = levelSettings.moduleSettings.GetModuleParam<QuateVia.ingame.PictureMatchingGame.MatchingItemType>(QuateVia.ingame.PictureMatchingGame.ModuleParams.ItemType, QuateVia.ingame.PictureMatchingGame.MatchingItemType.TextAndImage);

            // No image is set when the module shows text only. Image and sound paths always use
            // the lower-case text, while the shown text keeps the chosen case.
            string imagePath = itemType != ingame.PictureMatchingGame.MatchingItemType.Text ?
                "graphics/picturematching/" + content.ToLower() : null;

            string soundPath = "sound/picturematching/" + content.ToLower();

            item = new TrialItem(content, content, imagePath)
            {
                SoundFolder = soundFolder,
                presetSoundName = soundPath,
            };

            return item;
        }
    }
}
