/*
 * Runs a phonology trial game. GenerateTrial takes the special items (feedbackCorrect,
 * feedbackWrong, tutorial and model) out of the trial's item list and keeps their sounds for
 * later. It then loads sounds for the remaining non-target items and lays them out in a line of
 * sprite objects. Start reads the module parameters and starts the level instructions.
 * PlayTrialInstruction runs one instruction coroutine at a time, hands playback to the
 * PhonologyTestTrialBehaviour and then notifies its listener. The item behaviour calls the
 * feedback and tutorial coroutines after a click, and these show the audio indicator and set
 * levelAnimPlaying while they wait on the sound engine.
 */
using System.Collections;
using System.Collections.Generic;
using QuateVia.adaptation;
using QuateVia.game;
using QuateVia.levels;
using QuateVia.sound;
using UnityEngine;

namespace QuateVia.ingame
{
    public class PhonologyTest : BaseTrialGame
    {
        /// <summary>
        /// Each member names a module parameter whose Template attribute marks it as a bool; Start
        /// reads all three through GetModuleParam.
        /// </summary>
        public enum ModuleParams
        {
            [Template(typeof(bool))]
            highlightReplayedStimuli,
            [Template(typeof(bool))]
            stopHourglassDuringInstructions,
            [Template(typeof(bool))]
            highlighItemDuringInstruction
        }

        const int MAX_COLUMN_COUNT = 5;

        /// <summary>
        /// Filled from the matching special item in GenerateTrial and set back to null at the start
        /// of each GenerateTrial call; a field stays null when the trial has no such item or the
        /// item has no preset sound name.
        /// </summary>
        private RandomSound[] feedbackCorrectSounds;
        private RandomSound[] feedbackWrongSounds;
        private RandomSound[] tutorialSounds;
        private RandomSound[] modelSounds;

        /// <summary>
        /// These values are passed as the fallback arguments to GetModuleParam in Start.
        /// </summary>
        protected bool highlightItemDuringInstruction = true;
        protected bool highlightReplayedStimuli = false;
        /// <summary>
        /// Set true in GenerateTrial whenever a "model" item is present, even if that item carries
        /// no sound.
        /// </summary>
        protected bool hasModel = false;
        protected bool stopHourglassDuringInstruction = false;

        public bool HighlightReplayedStimuli
        {
            get { return highlightReplayedStimuli; }
        }

        public bool HighlightItemDuringInstruction
        {
            get { return highlightItemDuringInstruction; }
        }

        public bool HasModel
        {
            get { return hasModel; }
        }

        public bool StopHourglassDuringInstruction
        {
            get { return stopHourglassDuringInstruction; }
        }

        public IEnumerator PlayTutorialSounds()
        {
            yield return StartCoroutine(PlaySoundsWithIndicator(tutorialSounds));
        }

        public IEnumerator PlayFeedbackCorrectSounds()
        {
            yield return StartCoroutine(PlaySoundsWithIndicator(feedbackCorrectSounds));
        }

        public IEnumerator PlayFeedbackWrongSounds()
        {
            yield return StartCoroutine(PlaySoundsWithIndicator(feedbackWrongSounds));
        }

        public IEnumerator PlayModelSound()
        {
            yield return StartCoroutine(PlaySounds(modelSounds));
        }

        /// <summary>
        /// Null or empty input does nothing, so the indicator and levelAnimPlaying are only touched
        /// when there is something to play; levelAnimPlaying stays true for the whole playback.
        /// </summary>
        private IEnumerator PlaySoundsWithIndicator(RandomSound[] sounds)
        {
            if (sounds != null && sounds.Length > 0)
            {
                levelAnimPlaying = true;

                if (audioIndicatorObject != null)
                    audioIndicatorObject.SetActive(true);

                yield return StartCoroutine(PlaySounds(sounds));

                if (audioIndicatorObject != null)
                    audioIndicatorObject.SetActive(false);

                levelAnimPlaying = false;
            }
        }

        /// <summary>
        /// soundsLeft starts at 1 whatever the number of sounds passed, so the coroutine resumes on
        /// the first invocation of the listener handed to the sound engine.
        /// </summary>
        internal IEnumerator PlaySounds(params RandomSound[] sounds)
        {
            if (sounds != null && sounds.Length > 0)
            {
                int soundsLeft = 1;

                SoundListener playedHandler = new SoundListener(sound =>
                {
                    soundsLeft--;
                });

                // always use soundEngine because only it handles the queues of sounds
                trialSoundEngine.LoadAndQueueSounds(sounds, playedHandler);

                // Polls once per frame; if the listener is never invoked, the coroutine never
                // finishes and neither do the callers yielding on it.
                while (soundsLeft > 0)
                {
                    yield return null;
                }
            }
        }

        /// <summary>
        /// Builds a two-group level as raw text. Each group opens with "group:", then a "model"
        /// line that GenerateTrial removes as the model item, then three letter items with sounds,
        /// exactly one marked target="true".
        /// </summary>
        public override GameLevel GetLevelForTesting()
        {
            GameLevel level = new GameLevel("PhonologyTest");
            level.settings.trialSettings.soundFolder = GameSettings.DefaultSoundFolder;

            level.contentRawData.Add("group:");
            level.contentRawData.Add("model");
            level.contentRawData.Add("n sound=\"n\"");
            level.contentRawData.Add("n sound=\"n\"");
            level.contentRawData.Add("k sound=\"k\" target=\"true\"\n");

            level.contentRawData.Add("group:");
            level.contentRawData.Add("model");
            level.contentRawData.Add("a sound=\"a\"");
            level.contentRawData.Add("t sound=\"t\" target=\"true\"\n");
            level.contentRawData.Add("a sound=\"a\"");

            ApplyFeedbackTestSettings(level);
            return level;
        }

        protected override void Start()
        {
            base.Start();
            UseTemplateBackground();

            highlightReplayedStimuli = GetModuleParam(ModuleParams.highlightReplayedStimuli, highlightReplayedStimuli);
            highlightItemDuringInstruction = GetModuleParam(ModuleParams.highlighItemDuringInstruction, highlightItemDuringInstruction);
            stopHourglassDuringInstruction = GetModuleParam(ModuleParams.stopHourglassDuringInstructions, stopHourglassDuringInstruction);

            PlayLevelInstructionsAndStartTrial(1);
        }

        /// <summary>
        /// Non-null while an instruction routine runs, so a second request logs a warning instead
        /// of starting overlapping playback; the routine clears it when it ends.
        /// </summary>
        private Coroutine playTrialInstructionCoroutine = null;

        public override void PlayTrialInstruction(float delay = 0, SoundListener soundListener = null, bool automaticRepeat = false)
        {
            if (playTrialInstructionCoroutine == null)
            {
                playTrialInstructionCoroutine = StartCoroutine(PlayTrialInstructionRoutine(delay, soundListener));
            }
            else
            {
                Debug.LogWarning("Trying to replay trial instructions while the old one is still playing.");
            }
        }

        /// <summary>
        /// Waits the delay and lets the trial behaviour play the trial only when there is an active
        /// trial with instructions. The listener is invoked with null in every case, so a caller
        /// waiting on it is released even when nothing played.
        /// </summary>
        private IEnumerator PlayTrialInstructionRoutine(float delay, SoundListener soundListener)
        {
            Debug.Log(string.Format("Playing trial [{0}] instruction after {1} seconds.", activeTrial, delay));

            if (activeTrial != null && activeTrial.HasInstructions())
            {
                yield return new WaitForSeconds(delay);
                var ptTrialBehaviour = trialBehaviour as PhonologyTestTrialBehaviour;

                yield return StartCoroutine(ptTrialBehaviour.PlayTrial());
            }

            if (soundListener != null)
            {
                soundListener.Invoke(null);
            }

            playTrialInstructionCoroutine = null;
        }

        /// <summary>
        /// Lays the items out in a line; each created object's click is routed to
        /// itemBehaviour.ItemClicked.
        /// </summary>
        protected virtual List<BaseTrialObject> CreateTrialObjects(SpriteItemFactory itemFactory)
        {
            return itemFactory.GenerateLineTrial(activeTrial, 5, itemBehaviour.ItemClicked);
        }

        /// <summary>
        /// Only items with a preset sound name get sounds: InitItemSound(true) loads them and
        /// ItemSounds is returned. Otherwise this returns null, which the Play coroutines treat as
        /// nothing to play.
        /// </summary>
        private static RandomSound[] InitializeTrialSounds(TrialItem trialItem)
        {
            if (!string.IsNullOrEmpty(trialItem.presetSoundName))
            {
                trialItem.InitItemSound(true);
                return trialItem.ItemSounds;
            }

            return null;
        }

        internal protected override List<TrialItem> GenerateTrial()
        {
            // get the trial items
            List<TrialItem> items = activeTrial.Items;

            // reset sounds
            feedbackCorrectSounds = null;
            feedbackWrongSounds = null;
            tutorialSounds = null;
            modelSounds = null;
            hasModel = false;

            const string feedbackCorrect = "feedbackCorrect";
            const string feedbackWrong = "feedbackWrong";
            const string tutorial = "tutorial";
            const string model = "model";

            // Walks backwards so RemoveAt never shifts an item that is still to be visited.
            // Matching on RichText ignores case. If two items share a keyword, the one nearer the
            // front wins because it is visited last; with "tutorial" at indexes 4 and 1, index 4
            // is assigned first and index 1 then overwrites it.
            for (int i = items.Count - 1; i >= 0; i--)
            {
                if (items[i].RichText.Equals(feedbackCorrect, System.StringComparison.OrdinalIgnoreCase))
                {
                    feedbackCorrectSounds = InitializeTrialSounds(items[i]);
                    items.RemoveAt(i);
                    continue;
                }

                if (items[i].RichText.Equals(feedbackWrong, System.StringComparison.OrdinalIgnoreCase))
                {
                    feedbackWrongSounds = InitializeTrialSounds(items[i]);
                    items.RemoveAt(i);
                    continue;
                }

                if (items[i].RichText.Equals(tutorial, System.StringComparison.OrdinalIgnoreCase))
                {
                    tutorialSounds = InitializeTrialSounds(items[i]);
                    items.RemoveAt(i);
                    continue;
                }
                
                if (items[i].RichText.Equals(model, System.StringComparison.OrdinalIgnoreCase))
                {
                    hasModel = true;
                    modelSounds = InitializeTrialSounds(items[i]);
                    items.RemoveAt(i);
                    continue;
                }
            }

            // Target items are skipped here and get no sounds loaded in this loop.
            foreach (var item in items)
            {
                if (!item.isTarget)
                {
                    InitializeTrialSounds(item);
                }

                // setting text to empty in order to show only an image
                if (!string.IsNullOrEmpty(item.Image))
                {
                    item.RichText = string.Empty;
                }
            }

            // Runs after the special items are removed and image texts are cleared, so only
            // stimulus items are built and image items show no label.
            CreateTrialObjects(trialItemFactory as SpriteItemFactory);
            SetTrialInstruction();

            return items;
        }
    }
}
