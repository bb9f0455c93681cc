/*
 * Karaoke trial game that shows a sentence, plays its recording and highlights each word as
 * playback passes its timestamp. When the recording ends, the sentence is hidden and a dialog or
 * image question is shown. The trial type module parameter decides which factory and behaviours
 * are used. GenerateTrial parses the sentence and timestamps and replaces the trial's sound.
 * PlayTrialInstruction queues the sound with SoundStarted as its start callback and HideText in
 * its end listener, and Update moves the highlight while the sound plays.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using QuateVia.adaptation;
using QuateVia.avatar;
using QuateVia.game;
using QuateVia.game.Logging;
using QuateVia.levels;
using QuateVia.sound;
using QuateVia.ui;
using QuateVia.utils;
using Quatevia.levels;
using TMPro;
using UnityEngine;

namespace QuateVia.ingame.karaoke
{
    public class Karaoke : BaseTrialGame
    {
        [HeaderAttribute("Karaoke")] [SerializeField]
        private TMP_Text trialText;
        [SerializeField]
        private GameObject trialPanel;
        [SerializeField]
        private GameObject dialogContainer;
        [SerializeField]
        private TMP_Text dialogueText;
        [SerializeField]
        private GameObject imageSelection;
        [SerializeField]
        private TMP_Text imageText;
        [HeaderAttribute("Trial type")]
        [SerializeField]
        private ItemFactory dialogTrials;
        [SerializeField]
        private ItemFactory imageTrials;

        /// <summary>
        /// Set in InitItemFactory; it decides which factory is active and which question panel
        /// appears after reading.
        /// </summary>
        private flashlight.TrialType trialType;

        /// <summary>
        /// Playback positions at which the highlight leaves each word: word i stays highlighted
        /// until the position passes pauses[i].
        /// </summary>
        private float[] pauses;
        private int currentWord;
        private float nextPause;
        public Color highlightColor = Color.cyan;

        /// <summary>
        /// Non-null only between SoundStarted and HideText; Update does nothing while it is null.
        /// </summary>
        private QueuedSound trialSound;

        public enum ModuleParams
        {
            [TemplateAttribute(typeof(flashlight.TrialType))]
            TrialType,
            
            [TemplateAttribute(typeof(float))]
            
            ReadingSpeedValue
        }

        public override GameLevel GetLevelForTesting()
        {
            GameLevel gameLevel = null;
            // Only the Karaoke_Dialog_Preview game ID has a test level; any other ID logs an error
            // and returns null.
            if (LaunchConfig.Instance.gameID == GameID.Karaoke_Dialog_Preview)
            {
                gameLevel = GameLevels.Instance.GetLevel("Testing:KaraokeDialog");
            }

            if (gameLevel == null)
            {
                Debug.LogError("No test level for Karaoke!");
                return null;
            }

            ApplyFeedbackTestSettings(gameLevel);
            return gameLevel;
        }

        protected override void InitItemFactory()
        {
            // Dialog is passed as the fallback value for the TrialType parameter.
            trialType = GetModuleParam(ModuleParams.TrialType, flashlight.TrialType.Dialog);

            if (trialType == flashlight.TrialType.Dialog)
            {
                // Only the chosen factory is activated, and the trial and item behaviours come
                // from that same object so all three match.
                dialogTrials.gameObject.SetActive(true);
                trialItemFactory = dialogTrials;
                _trialBehaviour = dialogTrials.GetComponent<BaseTrialBehaviour>();
                _itemBehaviour = dialogTrials.GetComponent<BaseItemBehaviour>();
            }
            else
            {
                imageTrials.gameObject.SetActive(true);
                trialItemFactory = imageTrials;
                _trialBehaviour = imageTrials.GetComponent<BaseTrialBehaviour>();
                _itemBehaviour = imageTrials.GetComponent<BaseItemBehaviour>();
            }
        }

        protected override void Update()
        {
            base.Update();
            
            if (Game.Exited || Game.Paused || levelEnded || trialSound == null)
                return;

            // For "the cat sat|0.4,0.9", the highlight moves to "cat" once the position passes 0.4
            // and to "sat" once it passes 0.9.
            if (trialSound.playingSound.isPlaying && trialSound.playingSound.position > nextPause)
            {
                // Gives the finished word back the text's base color before the next word is
                // highlighted.
                SetWordColor(currentWord, trialText.color);
                currentWord++;
                SetWordColor(currentWord, highlightColor);

                // SetWordColor only edits the mesh color buffers; this pushes them to the rendered
                // mesh, and without it nothing changes on screen.
                trialText.UpdateVertexData();

                if (currentWord < pauses.Length)
                {
                    nextPause = pauses[currentWord];
                }
                else
                {
                    // Once all pauses are used, the clip length becomes the threshold, so the last
                    // word stays highlighted until the sound ends.
                    nextPause = trialSound.clip.length;
                }
            }
        }
        /// <summary>
        /// Recolors one word by walking from its first character to the next whitespace or the end
        /// of the text. Each visible character has all four vertices of its quad set. Word indexes
        /// beyond the word count are ignored, so advancing past the last word is harmless.
        /// </summary>
        private void SetWordColor(int currentWord, Color color)
        {
            TMP_TextInfo textInfo = trialText.textInfo;
            if (currentWord >= textInfo.wordCount)
                return;
            TMP_WordInfo wordInfo = textInfo.wordInfo[currentWord];

            for (int j = wordInfo.firstCharacterIndex; j < textInfo.characterCount; j++)
            {
                if (Char.IsWhiteSpace(textInfo.characterInfo[j].character))
                    break;

                TMP_CharacterInfo currentChar = textInfo.characterInfo[j];

                // Invisible characters are skipped but do not end the word.
                if (!currentChar.isVisible) continue;

                Color32[] newColors = textInfo.meshInfo[currentChar.materialReferenceIndex].colors32;
                newColors[currentChar.vertexIndex] = color;
                newColors[currentChar.vertexIndex + 1] = color;
                newColors[currentChar.vertexIndex + 2] = color;
                newColors[currentChar.vertexIndex + 3] = color;
            }
        }

        /// <summary>
        /// pauses must already have been filled from a PREVIEW item in GenerateTrial, or this
        /// fails.
        /// </summary>
        private void ResetTrial()
        {
            currentWord = 0;
            nextPause = pauses[0];
        }

        /// <summary>
        /// Called when the queued sound starts; storing it lets Update follow its playback, and the
        /// first word is highlighted right away.
        /// </summary>
        private void SoundStarted(QueuedSound queuedSound)
        {
            trialSound = queuedSound;
            SetWordColor(currentWord, highlightColor);
            trialText.UpdateVertexData();
        }

        public override void PlayTrialInstruction(float delay = 0, SoundListener soundListener = null,
            bool automaticRepeat = false)
        {
            if (activeTrial != null && activeTrial.HasInstructions())
            {
                SoundListener listener;

                if (GameSettings.CheckLoggingLevel(LoggingLevel.FullLogs))
                {
                    if (automaticRepeat)
                    {
                        GameLogger.instance.LogTrialEvent(GameLogEventType.TrialSoundStart,
                            new LogEventParameter("automaticRepeat", true));
                    }
                    else
                    {
                        GameLogger.instance.LogTrialEvent(GameLogEventType.TrialSoundStart);
                    }

                    // With full logging, the end listener also logs the sound end; in both
                    // branches the caller's listener runs before HideText.
                    listener = (queuedSound) =>
                    {

                        if (soundListener != null)
                        {
                            soundListener(queuedSound);
                        }
                        HideText();
                        GameLogger.instance.LogTrialEvent(GameLogEventType.TrialSoundEnd);
                    };
                }
                else
                {
                    listener = (queuedSound) =>
                    {
                        if (soundListener != null)
                        {
                            soundListener(queuedSound);
                        }
                        HideText();
                    };
                }

                // Only the first instruction is played; extra ones just log an error.
                if (activeTrial.GetInstructionCount() != 1)
                {
                    Debug.LogError("Karaoke only supports one sound per trial");
                }

                RandomSound sound = activeTrial.GetInstructions()[0];
                AudioClip audioClip = BaseSoundEngine.LoadClip(sound);
                
                
                trialSoundEngine.QueueSound(audioClip, listener, SoundStarted, delay: delay);
            }
            else
            {
                // With no instructions, the caller's listener is called at once with null and the
                // text is not hidden.
                if (soundListener != null)
                    soundListener(null);
            }
        }


        protected internal override List<TrialItem> GenerateTrial()
        {

            List<TrialItem> items = activeTrial.Items;

            for (int i = 0; i < items.Count; i++)
            {
                TrialItem item = items[i];
                
                if (item.itemType == ItemType.PREVIEW)
                {

                    // RichText is expected to hold "sentence|t0,t1,...": the part before '|' is
                    // shown and the part after is the list of timestamps.
                    string[] content = item.RichText.Split('|');
                    trialText.text = content[0];

                    string[] pauseLengths = content[1].Split(',');
                    pauses = new float[pauseLengths.Length];
                    for (int j = 0; j < pauseLengths.Length; j++)
                    {
                        // Invariant culture makes '.' the decimal separator regardless of the
                        // device locale.
                        pauses[j] = float.Parse(pauseLengths[j], CultureInfo.InvariantCulture);
                    }
                    

                    // Replaces any existing sounds with the single preset sound, which satisfies
                    // the one-sound rule in PlayTrialInstruction.
                    activeTrial.RemoveSoundInstructions();
                    RandomSound sound = new RandomSound(item.presetSoundName);
                    activeTrial.AddSoundInstruction(sound);
                }
                else if(item.itemType == ItemType.MODEL)
                {
                    if (trialType == flashlight.TrialType.Dialog)
                    {
                        // The MODEL item's text becomes the question that is revealed after the
                        // sentence has been read.
                        dialogueText.text = item.RichText;
                    }
                    else
                    {
                        imageText.text = item.RichText;
                    }
                }
                else
                {
                    trialItemFactory.CreateItem(item);
                }
            }

            // Marked as playing while the sentence is read; HideText clears the flag.
            trialBehaviour.trialAnimPlaying = true;
            trialPanel.SetActive(true);
            trialText.gameObject.SetActive(true);
            // the last trial's question is hidden until this sentence has been read
            dialogContainer.SetActive(false);
            imageSelection.SetActive(false);
            // Resets the highlight state before the sound is queued, so SoundStarted highlights
            // word 0.
            ResetTrial();
            PlayTrialInstruction(0.5f);
            return items;
        }

        private void HideText()
        {
            // Clearing the sound stops Update from moving the highlight any further.
            trialSound = null;
            if (GameSettings.CheckLoggingLevel(LoggingLevel.FullLogs))
            {
                GameLogger.instance.LogTrialEvent(GameLogEventType.TrialAnimationEnd);
            }

            trialPanel.SetActive(false);
            trialText.gameObject.SetActive(false);
            
            trialBehaviour.trialAnimPlaying = false;

            if (trialType == flashlight.TrialType.Dialog)
            {
                dialogContainer.SetActive(true);
            }
            else
            {
                imageSelection.SetActive(true);
            }
        }
    }
}
