/*
 * Bundles how levels are picked: the selector type, the level and assessment stream names, how
 * often assessments repeat, whether levels loop, and the LevelChooser to use.
 */
using QuateVia.game;
using QuateVia.levelchooser;
using QuateVia.player;

namespace Quatevia.levels
{
    public struct LevelSelectionSettings
    {
        public QuateVia.game.LevelSelectorType levelSelector;
        public string levelStreamName;
        public string assessmentStreamName;
        public int repeatAssessmentAfterLevels;
        public bool loopLevels;
        public LevelChooser levelChooser;
        public LevelSelectionSettings(LevelSelectorType levelSelectorType,
                                      string levelStream,
                                      string assessmentStream,
                                      int repeatAssessmentAfterLevels,
                                      bool loopLevels,
                                      LevelChooser levelChooser = null)
        {
            this.levelSelector = levelSelectorType;
            this.levelStreamName = levelStream;
            this.assessmentStreamName = assessmentStream;
            this.repeatAssessmentAfterLevels = repeatAssessmentAfterLevels;
            this.loopLevels = loopLevels;
            this.levelChooser = levelChooser;
            // After this constructor levelChooser is never null, because a DefaultLevelChooser
            // replaces a missing one. A struct made with default or the parameterless constructor
            // skips this step and keeps a null chooser.
            if (this.levelChooser == null)
                this.levelChooser = new DefaultLevelChooser();
        }
    }
}
