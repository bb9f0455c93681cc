/*
 * Turns each content line into one list of items with a model item first, and optionally shuffles
 * the order of lines. Trials are taken from the front of that list and their items shuffled.
 * TrialFinished decides on repeats: a cancelled sentence is always replayed, and an incorrect one
 * is replayed until tryCount reaches tries. A replay is a clone of the stored previousTrial, so it
 * carries that trial's tryCount.
 */
using System.Collections.Generic;
using System.Text;
using QuateVia.ingame;
using UnityEngine;

namespace QuateVia.adaptation
{
    /// <summary>
    /// Sentence forming levels: one trial per content line (the sentence's words, "*" words shown in place, and
    /// distractors after '|'), with the whole sentence as the model target ("word|word|word", the sound named by the
    /// sentence). A sentence not formed right on the first try is asked again, up to tries times in all.
    /// </summary>
    public class SentenceFormingAdaptation : AdaptationBase
    {
        public enum AdaptationParams
        {
            [Template(typeof(bool))]
            fixedOrder,
            [Template(typeof(int))]
            tries,
            [Template(typeof(bool))]
            playItemSounds
        }

        private List<List<TrialItem>> sentences;
        private Trial previousTrial;
        private bool repeatPreviousTrial;
        private int tries = 1;
        private bool playItemSounds;

        public SentenceFormingAdaptation()
        {
        }

        public override void SetupAdaptation()
        {
            // At least one try, so every sentence is asked at least once.
            tries = Mathf.Max(1, levelSettings.adaptationSettings.GetAdaptationParam(AdaptationParams.tries, tries));
            playItemSounds = levelSettings.adaptationSettings.GetAdaptationParam(AdaptationParams.playItemSounds, false);
            repeatPreviousTrial = false;
        }

        public override void SetContent(IList<string> content)
        {
            sentences = ParseGroupedSets(content);
            for (int i = 0; i < sentences.Count; i++)
            {
                // The model is inserted before the lines are shuffled, so it travels with its own
                // sentence.
                sentences[i].Insert(0, CreateModel(sentences[i]));
            }
            if (!levelSettings.adaptationSettings.GetAdaptationParam(AdaptationParams.fixedOrder, false))
            {
                sentences.Shuffle();
            }
        }

        /// <summary>
        /// The whole sentence: the words (not the distractors) in their order, separated by '|'.
        /// </summary>
        private TrialItem CreateModel(List<TrialItem> sentence)
        {
            List<TrialItem> words = new List<TrialItem>();
            for (int i = 0; i < sentence.Count; i++)
            {
                // Only TARGET and PREVIEW items are words of the sentence, and other types are
                // left out. Sorting by originalIndex restores the written order.
                if (sentence[i].itemType == ItemType.TARGET || sentence[i].itemType == ItemType.PREVIEW)
                {
                    words.Add(sentence[i]);
                }
            }
            words.Sort((a, b) => a.originalIndex.CompareTo(b.originalIndex));

            StringBuilder text = new StringBuilder();
            StringBuilder spoken = new StringBuilder();
            for (int i = 0; i < words.Count; i++)
            {
                if (i > 0)
                {
                    text.Append('|');
                    spoken.Append(' ');
                }
                // Example: words the, cat, runs give the text "the|cat|runs" and the spoken name
                // "the cat runs".
                text.Append(words[i].RichText);
                spoken.Append(words[i].PlainText);
            }

            // The model cannot be clicked. Its sound is looked up by the spoken sentence in the
            // level's sound folder.
            TrialItem model = new TrialItem(text.ToString(), text.ToString(), null);
            model.itemType = ItemType.MODEL;
            model.isTarget = true;
            model.canClick = false;
            model.presetSoundName = spoken.ToString();
            model.SoundFolder = levelSettings.trialSettings.soundFolder;
            return model;
        }

        public override int GetTrialsLeft(bool includePracticeTrials = true)
        {
            // A pending repeat counts as one trial, because its sentence has already been removed.
            return TrialsLeft(sentences.Count + (repeatPreviousTrial ? 1 : 0), includePracticeTrials);
        }

        public override Trial GetNextTrialInternal()
        {
            if (repeatPreviousTrial)
            {
                repeatPreviousTrial = false;
                return previousTrial.Clone();
            }
            if (sentences.Count == 0)
            {
                return null;
            }

            List<TrialItem> sentence = sentences[0];
            sentences.RemoveAt(0);

            Trial trial = new Trial();
            for (int i = 0; i < sentence.Count; i++)
            {
                TrialItem item = sentence[i].Clone();
                if (playItemSounds)
                {
                    // When sounds are on, this also applies to the model, since it is part of the
                    // list.
                    item.InitItemSound(true);
                }
                trial.AddItem(item);
            }
            // The model is shuffled along with the other items, so its position in the trial
            // varies.
            trial.Items.Shuffle();
            trial.IsMultipleChoice = true;
            trial.ItemCase = GetItemCase();
            // A new sentence starts at try 1. Repeats get their count from previousTrial.
            trial.tryCount = 1;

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
            // Example with tries 3: a wrong answer at try 1 raises tryCount to 2 and repeats, and
            // so does one at try 2. A wrong answer at try 3 moves on. Cancels do not raise
            // tryCount.
            if (trialResult != TrialResult.CorrectOnFirst && previousTrial.tryCount < tries)
            {
                previousTrial.tryCount++;
                repeatPreviousTrial = true;
            }
        }
    }
}
