/*
 * Adapts a GeneralDimension of syllables to the Contents interface. Every override forwards to
 * that one dimension, except GetContentType, which returns Syllables directly.
 */
namespace QuateVia.adaptation.generaldimension
{

	public class SyllableContents : Contents
    {
        private const ContentType contentType = ContentType.Syllables;

        GeneralDimension syllableDimension;

		public SyllableContents(string fileName, Contents letterContents,TargetSelector targetSelector)
        {
          // Builds the dimension from the text resource named by fileName, passing the
          // knowsAlphabet requirement, the letter contents, a GeneralDistractorGenerator(0), the
          // value 4 and the target selector. What those arguments control is decided inside
          // GeneralDimension.
          syllableDimension = new GeneralDimension(ContentType.Syllables, ResourceList.Instance.GetText(fileName), fileName, "Syllables", dimension.RequirementType.knowsAlphabet, letterContents, new GeneralDistractorGenerator(0), 4, false, targetSelector);
        }
        public SyllableContents(GeneralDimension syllableDimension)
        {
            // Uses the given dimension as it is, without loading any file.
            this.syllableDimension = syllableDimension;
        }

        public override Trial GetNextTrial()
        {
            return syllableDimension.GetNextTrial();
		}

		public override float GetPercentageKnown()
		{
            return syllableDimension.GetPercentageKnown();
		}

        public override float GetCorrectPercentage()
        {
            return syllableDimension.GetCorrectPercentage();
        }

        public override ContentType GetContentType()
        {
            return ContentType.Syllables;
        }

        public override void TrialFinished(ingame.TrialResult trialResult, int itemCount, int repeatCount)
        {
            // Always passes true as the second argument to the dimension's TrialFinished.
            syllableDimension.TrialFinished(trialResult, true, itemCount, repeatCount);
        }

        public override void PlayerSelectedSomething(string selectedItem, float knowledgeChange, System.Collections.Generic.List<string> correctAnswersVisible, System.Collections.Generic.List<string> wrongAnswersVisible)
        {
            // Only the selected item and the knowledge change are forwarded; the lists of visible
            // correct and wrong answers are not passed on.
            this.syllableDimension.PlayerSelectedSomething(selectedItem, knowledgeChange);
        }

        public override string PrintState()
        {
		    return syllableDimension.PrintState();
        }

        public override bool ContainsItem(string item)
        {
            return syllableDimension.ContainsItem(item);
        }

        public override float GetCorrectPercentageWeighed()
        {
            return syllableDimension.GetCorrectPercentageWeighed();
        }

        public override string GetName()
        {
            return syllableDimension.GetName();
        }

        /// <summary>
        /// Returns grouping reached in current dimension.
        /// </summary>
        public override int GetReachedDimensionIndex() {
            // The reached grouping is the dimension's latest known dimension index.
            return syllableDimension.GetLatestKnownDimensionIndex();
        }
        
    }
}
