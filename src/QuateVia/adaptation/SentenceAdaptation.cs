/*
 * Hands out the loaded sentences one at a time from the front of a list, each as a single-item
 * trial. Finished sentences are removed. Only a cancel brings a sentence back, replayed from
 * previousTrial, and wrong answers are not asked again.
 */
using System.Collections.Generic;
using QuateVia.ingame;
using UnityEngine;

namespace QuateVia.adaptation
{
    /// <summary>
    /// Sentence levels (segmentation, section picking): every content line is one sentence and one trial, whose only
    /// item is the whole sentence as the target. In content order if fixedOrder; the sentence sound is played as the
    /// instruction if playItemSounds.
    /// </summary>
    public class SentenceAdaptation : AdaptationBase
    {
        public enum AdaptationParams
        {
            [Template(typeof(bool))]
            fixedOrder,
            [Template(typeof(bool))]
            playItemSounds
        }

        private List<TrialItem> sentences;
        private Trial previousTrial;
        private bool repeatPreviousTrial;
        private bool playItemSounds;

        public SentenceAdaptation()
        {
        }

        public override void SetupAdaptation()
        {
            // Read once at setup. GetNextTrialInternal uses it for every trial.
            playItemSounds = levelSettings.adaptationSettings.GetAdaptationParam(AdaptationParams.playItemSounds, false);
            repeatPreviousTrial = false;
        }

        public override void SetContent(IList<string> content)
        {
            sentences = new List<TrialItem>(ParseItemList(content));
            // Order is decided once, when the content is loaded.
            if (!levelSettings.adaptationSettings.GetAdaptationParam(AdaptationParams.fixedOrder, false))
            {
                sentences.Shuffle();
            }
        }

        public override int GetTrialsLeft(bool includePracticeTrials = true)
        {
            // A pending replay counts as one more trial, because its sentence is already gone from
            // the list.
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

            TrialItem sentence = sentences[0].Clone();
            // Removed as soon as it is used, so from then on only previousTrial can show it again.
            sentences.RemoveAt(0);
            sentence.isTarget = true;

            Trial trial = new Trial();
            trial.AddItem(sentence);
            trial.ItemCase = GetItemCase();
            if (playItemSounds)
            {
                // The sound is initialized only when sounds are wanted, and the instruction is
                // added only if a sound was found.
                sentence.InitItemSound(true);
                if (sentence.HasItemSound)
                {
                    trial.AddSoundInstruction(sentence.ItemSounds);
                }
            }

            previousTrial = trial;
            return trial.Clone();
        }

        public override void TrialFinished(TrialResult trialResult, int answerClickedTimes)
        {
            // Only a cancel leads to a repeat. Every other result moves on to the next sentence.
            if (trialResult == TrialResult.Canceled)
            {
                repeatPreviousTrial = true;
            }
        }
    }
}
