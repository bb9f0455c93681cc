/*
 * Runs the colour memory game. Trial items are laid out in a line, the player clicks them, and
 * clicking the flower button ends the trial. Start wires the flower listener, sets the background
 * and begins the instructions and first trial. The flower handler fades every remaining item,
 * settles the trial result and calls EndTrial on the trial behaviour.
 */
using System.Collections.Generic;
using QuateVia.game;
using QuateVia.levels;
using QuateVia.sound;
using UnityEngine;

namespace QuateVia.ingame {
    public class MemoryTaskColours : BaseTrialGame {

        public GameObject flowerButton;

        /// <summary>
        /// A test level with the default sound folder and three trials.
        /// </summary>
        public override GameLevel GetLevelForTesting() {
            return new GameLevel("MemoryTaskColours") {
                settings =
                {
                    trialSettings =
                    {
                        soundFolder = GameSettings.DefaultSoundFolder
                    },
                    adaptationSettings =
                    {
                        trialCount = 3
                    }
                }
            };
        }

        protected override void Start() {
            base.Start();

            flowerButton.AddEventListener<game.MouseClickedEvent>(HandleFlowerClicked);

            UseTemplateBackground();
            
            PlayLevelInstructionsAndStartTrial(1.0f, 0.2f);
        }

        private void HandleFlowerClicked(game.MouseClickedEvent e) {
            var memoryBehav = trialBehaviour as MemoryTaskTrialBehaviour;
            // Clicks are ignored when there is no active trial, after the level has ended, or
            // while the trial instruction plays.
            if (activeTrial != null  && !levelEnded && !memoryBehav.IsPlayingInstruction) {

                //Disables clicking temporarily
                trialBehaviour.SetTrialItemsClickable(false);

                if (levelSounds.itemClickedSound != null) {
                    SoundEngine.Instance.Play(levelSounds.itemClickedSound);
                }

                //fade all items
                for (int i = 0; i < trialItemFactory.activeTrialObjects.Count; i++) {
                    FadeAndResetTrialItem(trialItemFactory.activeTrialObjects[i].gameObject, false, 0.6f, 0f);
                }
                // A first-try correct result becomes Wrong when the target lookup still returns an
                // item marked as target. An undecided result becomes Wrong and is recorded as a
                // mistake.
                if (trialResult == TrialResult.CorrectOnFirst) {
                    var wrongTargetBackground = trialBehaviour.GetTargetAnswerObject(true);
                    if (wrongTargetBackground != null && wrongTargetBackground.Item.isTarget == true) { //the background is target
                        trialResult = TrialResult.Wrong;        
                    }
                }
                else if (trialResult == TrialResult.NotDefined) {
                    trialResult = TrialResult.Wrong;
                    RecordItemMistake();
                }

                trialBehaviour.EndTrial();

            }
        }

        protected override void RecordItemMistake() {
            // Mistakes are recorded only when the trial has a first target.
            if(activeTrial.firstTarget != null) {
                base.RecordItemMistake();
            }
        }

        protected internal override List<adaptation.TrialItem> GenerateTrial() {
            SpriteItemFactory spriteItemFactory = trialItemFactory as SpriteItemFactory;

            //Includes target item and active adaptations item(s)
            var itemCount = activeTrial.Items.Count;

            // The count includes the target and any adaptation items. Each generated item reports
            // its clicks to itemBehaviour.ItemClicked.
            spriteItemFactory.GenerateLineTrial(activeTrial, itemCount, itemBehaviour.ItemClicked);
            return activeTrial.Items;
        }

        internal override void SetTestRobotActive(bool testRobotActive) {
            if (testRobotActive) {
                // With the robot on, a TestRobot object carrying the colour-task robot is created
                // instead of running the base handling.
                var testRobot = new GameObject("TestRobot");
                testRobot.AddComponent<TestRobotMemoryTaskColours>();
                HandleAudioSpeed();
            }
            else {
                base.SetTestRobotActive(testRobotActive);
            }
        }
    }
}
