/*
 * Runs a fixed test that plays each target's sound and shows all content items, one trial per
 * target, until the target list is used up. SetContent builds the items and targets from content
 * lines and sets the level's trial and item counts to the number of targets. GetNextTrialInternal
 * always serves the front target and returns null once none are left. TrialFinished removes that
 * target, and when storeKnowledge is set it raises or resets the player's knowledge of it.
 */
using QuateVia.ValtaNix.Content;
using QuateVia.ingame;
using QuateVia.sound;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace QuateVia.adaptation
{
    /// <summary>
    /// Adaptation for showing player letters. uses LetterAdaptationItem, which
    /// will contain all letters user has
    /// </summary>
    public class LetterSoundTestAdaptation : AdaptationBase
    {
        public enum AdaptationParams
        {
            [Template(typeof(bool))]
            storeKnowledge,
            [Template(typeof(bool))]
            shuffle
        }

        private List<TrialItem> items = null;
        private List<string> targets = null;
        private bool storeKnowledge = false;
        private Trial previousTrial = null;
        private int correctCount = 0;
        private bool shuffle = false;

        /// <summary>
        /// Every trial shows all items, and only the item whose name equals the front target is
        /// marked and voiced. A repeated name therefore marks every item with that name.
        /// </summary>
        public override Trial GetNextTrialInternal()
        {
            if (targets.Count == 0)
            {
                return null;
            }
            string text = targets[0];
            Trial trial = new Trial();
            foreach (TrialItem ti in items)
            {
                var t = ti.Clone();
                if (text.Equals(ti.name))
                {
                    t.isTarget = true;
                    trial.AddSoundInstruction(ti.ItemSounds);
                }
                trial.AddItem(t);
            }
            previousTrial = trial;
            previousTrial.ItemCase = GetItemCase();
            return trial;
        }

        public override int GetTrialsLeft(bool includePracticeTrials = true)
        {
            return targets.Count;
        }

        public override void SetupAdaptation()
        {
            storeKnowledge = levelSettings.adaptationSettings.GetAdaptationParam(AdaptationParams.storeKnowledge, storeKnowledge);
            shuffle = levelSettings.adaptationSettings.GetAdaptationParam(AdaptationParams.shuffle, shuffle);
        }

        /// <summary>
        /// A canceled trial leaves the target in place, so the same target is served again.
        /// </summary>
        public override void TrialFinished(TrialResult trialResult, int answerClickedTimes)
        {
            if (trialResult == TrialResult.Canceled)
            {
                return;
            }
            targets.RemoveAt(0);
            string itemThatPlayerChose = null;
            if (storeKnowledge)
            {
                try
                {
                    // The stored key is the lowercased target text, replaced by its word structure
                    // when it is longer than one character. If this fails, an empty key is used.
                    itemThatPlayerChose = previousTrial.firstTarget.RichText.ToLower();
                    if (itemThatPlayerChose.Length > 1)
                    {
                        itemThatPlayerChose = WordStructure.GetStructure(itemThatPlayerChose);
                    }
                }
                catch (Exception)
                {
                    itemThatPlayerChose = string.Empty;
                }
            }
            if (trialResult == TrialResult.CorrectOnFirst)
            {
                correctCount++;
                if (storeKnowledge)
                {
                    // A correct answer adds 3 knowledge and records the number of distractors as
                    // item count minus one; any other result resets the knowledge.
                    PlayerKnowledge.IncreaseItemKnowledge(itemThatPlayerChose, 3);
                    PlayerKnowledge.SetDistractorsCount(itemThatPlayerChose, previousTrial.Items.Count - 1);
                }
            }
            else
            {
                if (storeKnowledge)
                {
                    PlayerKnowledge.ResetItemKnowledge(itemThatPlayerChose);
                }
            }
        }

        public override void SetContent(IList<string> content)
        {
            items = new List<TrialItem>();
            targets = new List<string>();
            ItemCase itemCase = GetItemCase();
            foreach (string line in content)
            {
                // Lines containing sound=" describe one item each. Other lines are comma-separated
                // entries of the form text or text(soundPath), and a leading * makes the item
                // appear without ever being a target.
                if (line.Contains("sound=\""))
                {
                    TrialItem item = ParseItem(line, itemCase, levelSettings.trialSettings.soundFolder);
                    item.InitItemSound(true);
                    items.Add(item);
                    targets.Add(item.RichText);
                }
                else
                {
                    var itemNames = line.Split(',');
                    foreach (string ti in itemNames)
                    {
                        RandomSound itemSound = null;
                        int soundStartInd = ti.IndexOf("(");
                        if (soundStartInd == -1)
                        {
                            soundStartInd = ti.Length;
                        }
                        string itemText = ti.Substring(0, soundStartInd).Trim();
                        bool isSilentScreen = false;
                        if (itemText.StartsWith("*"))
                        {
                            isSilentScreen = true;
                            itemText = itemText.Substring(1);
                        }
                        int soundEndInd = ti.IndexOf(")");
                        if (soundEndInd >= 0)
                        {
                            string itemSoundPath = ti.Substring(soundStartInd + 1, soundEndInd - soundStartInd - 1).Trim();
                            itemSound = TrialItem.FindItemSound(itemSoundPath, levelSettings.trialSettings.soundFolder);
                        }
                        var item = new TrialItem(itemText, itemText);
                        // Without an explicit sound path, or when that path finds nothing, the
                        // sound is looked up by the item text.
                        if (itemSound == null)
                        {
                            itemSound = TrialItem.FindItemSound(itemText, levelSettings.trialSettings.soundFolder);
                        }

                        if (itemSound != null)
                        {
                            item.SetItemSound(itemSound);
                        }
                        item.ItemCase = itemCase;
                        items.Add(item);

                        if (!isSilentScreen)
                        {
                            targets.Add(itemText);
                        }
                    }
                }
            }
            // With shuffle off, the fixed seed gives the same target order on every run; with
            // shuffle on, the order is random.
            if (!shuffle)
            {
                targets.Shuffle(123456);
            }
            else
            {
                targets.Shuffle();
            }

            // Every trial must show every item, so the minimum and maximum item counts are both
            // set to the target count.
            levelSettings.adaptationSettings.trialCount = targets.Count;
            levelSettings.adaptationSettings.minItems = targets.Count;
            levelSettings.adaptationSettings.maxItems = targets.Count;
        }

        public override void LogEndResult(LevelResult levelResult)
        {
        }
    }
}
