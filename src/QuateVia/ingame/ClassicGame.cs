/*
 * Runs the classic trial game on top of BaseTrialGame. A test level is chosen by game ID, and if
 * no background scene is set, Start uses the template background and plays the level instructions.
 * Each time a trial is generated, an item whose rich text is exactly "skipTrial" turns the trial
 * into a skip screen. The items are cleared, the trial is marked as practice, its sound
 * instructions are removed, and a skip button is shown. Otherwise the factory lays out the items
 * with click handling, wrapped in playing the trial instruction. Pressing the skip button hides it
 * again and ends the trial as Skipped.
 */
using System;
using UnityEngine;
using System.Collections.Generic;
using QuateVia.adaptation;
using QuateVia.levels;
using QuateVia.game;


namespace QuateVia.ingame {
    public class ClassicGame : BaseTrialGame {

        GameObject skipButton;
        
        /// <summary>
        /// The two known game IDs load named levels, and every other ID gets a fresh "ClassicGame"
        /// level with the default sound folder. Feedback test settings are applied in all three
        /// cases.
        /// </summary>
        public override GameLevel GetLevelForTesting () {
            GameLevel level = null;
            switch (LaunchConfig.Instance.gameID) {
            //test for old test versions
                case GameID.KessuGame:
                level = GameLevels.Instance.GetLevel("Séquence 1:Niveau 1");
                    break;
                case GameID.ReadAll:
                level = GameLevels.Instance.GetLevel("ReadAll:Assosiaatiotehtävä");
                    break;
                default:
                level = new GameLevel("ClassicGame");
                    level.settings.trialSettings.soundFolder = game.GameSettings.DefaultSoundFolder;
                    break;
            }

            ApplyFeedbackTestSettings(level);
            
            return level;
        }

        protected override void Start () {
        base.Start();

            if (this.backgroundScenes == BackgroundScene.None) {
                UseTemplateBackground();

                //fast hack
                PlayLevelInstructionsAndStartTrial(0.2f);
            }
        }
        
        protected internal override List<TrialItem> GenerateTrial ()
        {
            // The as cast yields null if the factory is another type; the factory is only used in
            // the non-skip branch.
            PositioningItemFactory factory = trialItemFactory as PositioningItemFactory;
            bool skipTest = false;
            List<TrialItem> trialItems = activeTrial.Items;

            for (int i = 0; i < trialItems.Count; i++) {
                // An ordinal-style, case-sensitive match: "SkipTrial" would not trigger the skip
                // screen.
                if (trialItems [i].RichText.Equals ("skipTrial", StringComparison.InvariantCulture)) {
                    trialItems[i].SetItemSound(null); //make sure not to call item destroy
                    trialItems.Clear();
                    //Enable skip button in this state
                    skipTest = true;
                    break;
                }
            }

            if (skipTest) {
                activeTrial.practiceTrial = true;
                activeTrial.RemoveSoundInstructions ();
                // The button is instantiated from Resources on the first skip trial and reused, by
                // reactivating it, on later ones.
                if (skipButton == null) {
                    skipButton = Instantiate (Resources.Load<GameObject> ("SkipArrow/SkipButton"), Vector3.zero, Quaternion.identity) as GameObject;
                    skipButton.GetComponent<ButtonScaler>().enabled = false;
                    skipButton.transform.localScale = Vector3.one;
                    skipButton.AddEventListener<MouseClickedEvent>(e => SkipTrial());
                }
                else
                {
                    skipButton.SetActive(true);
                }
            } else {
                SetTrialInstruction ();
                // itemBehaviour.ItemClicked is passed as the listener for clicks on the generated
                // items.
                factory.GenerateLineTrial (activeTrial, 0, new GameEventListener<QuateVia.game.BaseEvent> (itemBehaviour.ItemClicked));
                PlayTrialInstruction ();
            }

            return activeTrial.Items;
        }

        internal override void SkipTrial() {
            skipButton.SetActive(false);
            // The result is recorded before EndTrial runs, so anything EndTrial reads sees
            // Skipped.
            this.trialResult = TrialResult.Skipped;
            this.trialBehaviour.EndTrial();
        }
    }
}
