/*
 * Runs a sentence-building trial. GenerateTrial takes the model item out of the trial and creates
 * draggable word objects for targets and distractors. It also builds one sentence holder for each
 * target or preview item before the thought bubbles are revealed. While the player arranges words,
 * Update shows the forward button only when every holder is filled and no animation is running.
 * ApplySentence compares the '|'-joined sentence read from the panel with the stored model text. A
 * match ends the trial, and a mismatch flashes and returns the wrong words before play resumes.
 * modelSentence is set in GenerateTrial and read by ApplySentence and RecordItemMistake.
 */
using QuateVia.adaptation;
using QuateVia.levels;
using QuateVia.sound;
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace QuateVia.ingame.sentenceforming
{
    public class SentenceForming : BaseTrialGame
    {
        public enum ModuleParams
        {
            [Template(typeof(bool))]
            RightToLeft,
        }

        [SerializeField]
        [Header("SentenceForming")]
        private SentencePanel sentencePanel;

        string modelSentence;

        protected override void Awake()
        {
            base.Awake();
            // This runs in Awake so the flag is already set when SentencePanel.Start reads it to
            // flip the layout. The parameter defaults to false.
            sentencePanel.rightToLeft = GetModuleParam<bool>(ModuleParams.RightToLeft, false);
        }

        public override QuateVia.levels.GameLevel GetLevelForTesting()
        {
            GameLevel level = new GameLevel("SentenceForming");
            level.contentRawData.Add("j'ai dit non !* |");
            level.settings.trialSettings.soundFolder = "sound/stream2";
            level.contentRawData.Add("dans ma valise\\, il y a une trousse et une brosse à cheveux |");
            level.contentRawData.Add("le prince, charmant*, part, sur, son cheval, brun | par, tsur");
            ApplyFeedbackTestSettings(level);
            return level;
        }

        protected internal override List<TrialItem> GenerateTrial()
        {
            // Marks the trial as animating, which keeps the forward button hidden. The flag is
            // cleared only in the thought-bubble callback below.
            trialBehaviour.trialAnimPlaying = true;

            // Disable all item holders until the animations are done
            ((SentenceItemFactory)trialItemFactory).SetItemsHoldersEnabled(false);

            // Works on a copy, so removing the model item leaves activeTrial.Items untouched.
            List<TrialItem> trialItems = new List<TrialItem>(activeTrial.Items);
            // Search model and remove it
            for (int i = trialItems.Count - 1; i >= 0; i--)
            {
                TrialItem item = trialItems[i];
                // The scan runs from the end and stops at the first model it finds, so only one
                // model item is taken. Its sounds become the trial instruction.
                if (item.itemType == ItemType.MODEL)
                {
                    modelSentence = item.PlainText;
                    trialItems.RemoveAt(i);

                    activeTrial.AddSoundInstruction(item.ItemSounds);
                    break;
                }
            }

            // The first pass goes in item order. CreateItem adds a holder for each target, and
            // each preview gets an empty holder here, so holder children follow item order.
            for (int i = 0; i < trialItems.Count; i++)
            {
                TrialItem item = trialItems[i];
                if (item.itemType == ItemType.TARGET || item.itemType == ItemType.DISTRACTOR)
                {
                    trialItemFactory.CreateItem(item);
                }
                else if (item.itemType == ItemType.PREVIEW)
                {
                    ((SentenceItemFactory)trialItemFactory).AddWordHolder();
                }
            }

            // Previews are placed in a second pass because AddPreviewItem finds its holder by
            // child index, and that child exists only after every holder has been added.
            for (int i = 0; i < trialItems.Count; i++)
            {
                TrialItem item = trialItems[i];
                if (item.itemType == ItemType.PREVIEW)
                {
                    ((SentenceItemFactory)trialItemFactory).AddPreviewItem(item, item.originalIndex);
                }
            }

            // The instruction plays and the item holders are re-enabled only once the bubble and
            // layout fade-in completes.
            sentencePanel.ShowThoughtBubbles(delegate {
                PlayTrialInstruction();
                ((SentenceItemFactory)trialItemFactory).SetItemsHoldersEnabled(true);
                trialBehaviour.trialAnimPlaying = false;
            });

            return trialItems;
        }

        protected override void Update()
        {
            base.Update();

            // SentenceReady stays false until every holder is Used or Predetermined.
            forwardButton.SetActive(!trialBehaviour.trialAnimPlaying && sentencePanel.SentenceReady());
        }

        public void ApplySentence()
        {
            bool allTargets;
            string formedSentence = sentencePanel.GetCurrentSentence(out allTargets);
            string loggingSentence = sentencePanel.GetCurrentLoggingSentence();
            // Case-insensitive match against the model. The formed text joins one field per holder
            // with '|', so three placed words give 'a|b|c' and an empty middle holder gives
            // 'a||c'.
            if (modelSentence.Equals(formedSentence, StringComparison.InvariantCultureIgnoreCase))
            {
                UpdateTrialResult(true);
                ((SentenceItemBehaviour)itemBehaviour).SentenceFormed(loggingSentence, true);
                CorrectClicked(forwardButton);
                trialBehaviour.trialAnimPlaying = true;
                sentencePanel.HideSpeechBubbles();
                trialBehaviour.EndTrial();
            }
            else
            {
                UpdateTrialResult(false);
                ((SentenceItemBehaviour)itemBehaviour).SentenceFormed(loggingSentence, false);
                WrongClicked(forwardButton);
                trialBehaviour.trialAnimPlaying = true;
                // Items stay unclickable while RemoveIncorrect marks the wrong words for a second
                // and sends them back. The callback restores clicks.
                trialBehaviour.SetTrialItemsClickable(false);

                StartCoroutine(sentencePanel.RemoveIncorrect(modelSentence, delegate
                {
                    trialBehaviour.trialAnimPlaying = false;
                    trialBehaviour.SetTrialItemsClickable(true);
                    if (trialBehaviour.feedback.repeatSoundAfterWrong)
                    {
                        PlayTrialInstruction();
                    }
                }));
            }
        }

        public void SetupWordHolders()
        {
            sentencePanel.SetupWordHolders();
        }

        protected override void RecordItemMistake()
        {
            // No mistake is counted on the first try of a practice trial.
            if (activeTrial.practiceTrial && activeTrial.tryCount <= 1)
            {
                return;
            }
            // When the trial result is already Wrong, no further mistake is added.
            if (trialResultBefore == TrialResult.Wrong)
            {
                return;
            }
            int mistakes;
            // TryGetValue leaves 0 for a sentence not seen before, so its first mistake stores 1.
            itemMistakes.TryGetValue(modelSentence, out mistakes);
            mistakes++;
            itemMistakes[modelSentence] = mistakes;
        }
    }
}
