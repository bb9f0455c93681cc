/*
 * Runs a letter-sound trial module. Start reads the allowed number of wrong selections, then reads
 * the row count, column count and item size and applies each positive value to a positioning item
 * factory. It then plays the level instructions and starts the first trial. Each trial is laid out
 * as a line of items and the module is locked. When the trial has no instruction, one is built
 * from the target items' first sounds. The lock is released only when the trial instruction has
 * finished playing.
 */
using System.Collections.Generic;
using System.Diagnostics;
using QuateVia.adaptation;
using QuateVia.game;
using QuateVia.levels;
using QuateVia.sound;

namespace QuateVia.ingame
{
    using Debug = UnityEngine.Debug;

    public class LetterSoundTest : BaseTrialGame
    {
        private int allowedWrongItemSelections = 0;
        public int AllowedWrongItemSelections { get { return allowedWrongItemSelections; } }

        public enum ModuleParams
        {
            [Template(typeof(int))]
            AllowedWrongItemSelections,
            [Template(typeof(int))]
            ColumnCount,
            [Template(typeof(int))]
            RowCount,
            [Template(typeof(float))]
            ItemSize
        }

        /// <summary>
        /// In the InteractiveP2 game this looks up a named level. If the game ID differs, or the
        /// lookup yields null, it falls back to a bare level that sets only the default sound
        /// folder.
        /// </summary>
        public override GameLevel GetLevelForTesting()
        {
            GameLevel level = null;

            if (LaunchConfig.Instance.gameID == GameID.InteractiveP2)
            {
                level = GameLevels.Instance.GetLevel("ReadAll:Sanojen tunnistustehtävä", true);
            }

            if (level == null)
            {
                level = new GameLevel("LetterSoundTest-Feedback");
                level.settings.trialSettings.soundFolder = GameSettings.DefaultSoundFolder;
            }

            return level;
        }

        protected override void Start()
        {
            base.Start();
            allowedWrongItemSelections = GetModuleParam(ModuleParams.AllowedWrongItemSelections, allowedWrongItemSelections);

            PositioningItemFactory itemFactory = trialItemFactory as PositioningItemFactory;
            if (itemFactory != null)
            {
                // The defaults -1 and 0f mean "not set". Only positive values override the
                // factory, so a missing or zero parameter keeps the factory's own layout.
                int paramValue = GetModuleParam(ModuleParams.RowCount, -1);
                if (paramValue > 0)
                    itemFactory.overridingRowCount = paramValue;

                paramValue = GetModuleParam(ModuleParams.ColumnCount, -1);
                if (paramValue > 0)
                    itemFactory.overridingColumnCount = paramValue;

                float fParamValue = GetModuleParam(ModuleParams.ItemSize, 0f);
                if (fParamValue > 0)
                    itemFactory.overridingItemSize = fParamValue;
            }

            PlayLevelInstructionsAndStartTrial(0.2f);
        }

        protected internal override List<TrialItem> GenerateTrial()
        {
            var result = activeTrial.Items;
            (this.trialItemFactory as PositioningItemFactory).GenerateLineTrial(this.activeTrial, 0, this.itemBehaviour.ItemClicked, null);

            // The lock stays on until InstructionsPlayed clears it once the trial instruction has
            // finished.
            trialBehaviour.trialAnimPlaying = true; //Lock module

            if (!activeTrial.HasInstructions())
            {//We generate a dynamic sound instruction e.g. "Mikä on T?"
                List<RandomSound> sounds = new List<RandomSound>();
                // Only target items that carry a sound contribute. If none do, an empty list is
                // still passed to AddSoundInstruction.
                foreach (var itemResult in result)
                {
                    if (itemResult.isTarget && itemResult.HasItemSound)
                    {
                        sounds.Add(itemResult.FirstItemSound);
                    }
                }

                activeTrial.AddSoundInstruction(sounds);
            }

            //Play item sound 
            //First item sound of each target item is the instructional audio for this type of task
            PlayTrialInstruction(0f, InstructionsPlayed);

            return result;
        }

        /// <summary>
        /// Completion callback for PlayTrialInstruction. The sound argument is ignored; only the
        /// end of playback matters.
        /// </summary>
        void InstructionsPlayed(QueuedSound sound)
        {
            trialBehaviour.trialAnimPlaying = false; //Release module
        }
    }
}
