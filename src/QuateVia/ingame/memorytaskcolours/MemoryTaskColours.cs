/*
 * Runs a colour memory task in which the player clicks items and then presses a flower button to
 * end the trial. MemoryTaskItemBehaviour records the clicks into SelectionOrder. A flower press
 * counts only while a trial is active and no instruction is playing. It fades all remaining items,
 * settles the trial result, reports the selection order joined with "|", and ends the trial.
 * GenerateTrial clears the order and lays every trial item out in a line. With the test robot on,
 * a TestRobotMemoryTaskColours object is created in place of the base robot.
 */
using System.Collections.Generic;
using QuateVia.adaptation;
using QuateVia.game;
using QuateVia.ingame;
using QuateVia.levels;
using QuateVia.sound;
using UnityEngine;

namespace QuateVia.ingame.memorytaskcolours
{
    public class MemoryTaskColours : BaseTrialGame
    {
        /// <summary>
        /// Must be assigned: Start subscribes to its clicks, and the trial behaviour switches its
        /// clickability around each trial.
        /// </summary>
        public GameObject flowerButton;

        /// <summary>
        /// Caches the cast item behaviour. The direct cast throws if itemBehaviour is some other
        /// type, so null is returned only when itemBehaviour itself is null.
        /// </summary>
        private List<string> SelectionOrder
        {
            get
            {
                if (_itemBehaviour == null)
                {
                    _itemBehaviour = (MemoryTaskItemBehaviour)itemBehaviour;
                }

                if (_itemBehaviour == null)
                {
                    return null;
                }

                return ((MemoryTaskItemBehaviour)_itemBehaviour).SelectionOrder;
            }
        }

        public override GameLevel GetLevelForTesting()
        {
            GameLevel level = new GameLevel("MemoryTaskColours");
            level.settings.trialSettings.soundFolder = GameSettings.DefaultSoundFolder;
            level.settings.adaptationSettings.trialCount = 3;
            return level;
        }

        protected override void Start()
        {
            base.Start();
            flowerButton.AddEventListener<QuateVia.game.MouseClickedEvent>(HandleFlowerClicked);
            UseTemplateBackground();
            PlayLevelInstructionsAndStartTrial(1f);
        }

        void HandleFlowerClicked(QuateVia.game.MouseClickedEvent e)
        {
            MemoryTaskTrialBehaviour memoryTrialBehaviour = trialBehaviour as MemoryTaskTrialBehaviour;

            if (activeTrial != null && !levelEnded && !memoryTrialBehaviour.IsPlayingInstruction)
            {
                // play click sounds
                if (levelSounds.itemClickedSound != null)
                {
                    QuateVia.sound.SoundEngine.Instance.Play(levelSounds.itemClickedSound);
                }

                // Every object still on screen is faded and reset, since the press ends the trial.
                for (int i = 0; i < this.trialItemFactory.activeTrialObjects.Count; i++)
                {
                    FadeAndResetTrialItem(trialItemFactory.activeTrialObjects[i].gameObject, false, fadeTime : 0.6f);
                }

                // correct answer clicked on the wrong place
                // this means wrong trial result
                if (trialResult == TrialResult.CorrectOnFirst)
                {
                    BaseTrialObject targetObj = trialBehaviour.GetTargetAnswerObject();
                    if (targetObj != null && targetObj.Item.isTarget)
                    {
                        trialResult = TrialResult.Wrong;
                    }
                }
                // player clicked our item for the first time
                else if (trialResult == TrialResult.Undetermined)
                {
                    trialResult = TrialResult.Wrong;
                    RecordItemMistake();
                }

                // The log string joins the names in click order, for example ["red", "blue"]
                // becomes "red|blue"; the flag is true only if the result is still CorrectOnFirst.
                itemBehaviour.itemEvents.InvokeTrialSelectedEvent(string.Join("|", SelectionOrder.ToArray()), trialResult == TrialResult.CorrectOnFirst);

                // Items stop taking clicks before the trial ends, so no click arrives between the
                // flower press and the end of the trial.
                trialBehaviour.SetTrialItemsClickable(false);
                trialBehaviour.EndTrial();
            }
        }

        /// <summary>
        /// A mistake is recorded only when the trial has a first target.
        /// </summary>
        protected override void RecordItemMistake()
        {
            if (activeTrial.firstTarget != null)
            {
                base.RecordItemMistake();
            }
        }

        /// <summary>
        /// Clearing first gives each trial its own selection log; passing the full item count puts
        /// every item in the line.
        /// </summary>
        protected internal override List<TrialItem> GenerateTrial()
        {
            SelectionOrder.Clear();

            SpriteItemFactory itemFactory = trialItemFactory as SpriteItemFactory;
            itemFactory.GenerateLineTrial(activeTrial, activeTrial.Items.Count, itemBehaviour.ItemClicked);

            return activeTrial.Items;
        }

        /// <summary>
        /// The robot component finds the flower by name in its Awake; turning the robot off is left
        /// to the base class.
        /// </summary>
        internal override void SetTestRobotActive(bool testRobotActive)
        {
            if (testRobotActive)
            {
                var testRobot = new GameObject("TestRobot");
                testRobot.AddComponent<TestRobotMemoryTaskColours>();
                HandleAudioSpeed();
            }
            else
            {
                base.SetTestRobotActive(testRobotActive);
            }
        }
    }
}
