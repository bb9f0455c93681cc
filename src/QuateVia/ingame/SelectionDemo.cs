/*
 * Demo trial game. Its test level has one raw content line and the default sound folder. Start
 * plays the level instructions and starts a trial after 0.2 seconds. Each trial lays its items out
 * in a line, sends item clicks to itemBehaviour.ItemClicked and plays the trial instruction.
 */
using System.Collections.Generic;
using QuateVia.adaptation;
using QuateVia.game;
using QuateVia.levels;

namespace QuateVia.ingame
{
    public class SelectionDemo : BaseTrialGame
    {
        public override GameLevel GetLevelForTesting()
        {
            GameLevel level = new GameLevel("SelectionDemo");
            level.settings.trialSettings.soundFolder = GameSettings.DefaultSoundFolder;
            level.AddContentRawData("top[mop] | map");
            return level;
        }

        protected override void Start()
        {
            base.Start();
            PlayLevelInstructionsAndStartTrial(0.2f);
        }

        protected internal override List<TrialItem> GenerateTrial()
        {
            SetTrialInstruction();
            // The trial item factory must be a PositioningItemFactory; otherwise the cast gives
            // null and the next line throws.
            PositioningItemFactory factory = trialItemFactory as PositioningItemFactory;
            factory.GenerateLineTrial(activeTrial, 0, new GameEventListener<BaseEvent>(itemBehaviour.ItemClicked));
            PlayTrialInstruction();
            return activeTrial.Items;
        }
    }
}
