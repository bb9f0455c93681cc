/*
 * Adapts a GeneralDimension of words to the Contents interface. Every override forwards to that
 * one dimension, except GetContentType, which returns Words directly.
 */
namespace QuateVia.adaptation.generaldimension
{
    public class WordContents : Contents
    {
        private const ContentType contentType = ContentType.Words;
        
        GeneralDimension wordDimension;

        public WordContents(string fileName, Contents letterContents, TargetSelector targetSelector)
        {
            // Builds the dimension from the text resource named by fileName, passing the
            // knowsAlphabet requirement, the letter contents, a GeneralDistractorGenerator(0), the
            // value 4 and the target selector. What those arguments control is decided inside
            // GeneralDimension.
            wordDimension = new GeneralDimension(ContentType.Words, ResourceList.Instance.GetText(fileName), fileName, "Words", dimension.RequirementType.knowsAlphabet, letterContents, new GeneralDistractorGenerator(0), 4, false, targetSelector);            
        }

        public WordContents(GeneralDimension wordDimension)
        {
            // Uses the given dimension as it is, without loading any file.
            this.wordDimension = wordDimension;
        }

        public override Trial GetNextTrial()
        {
            return wordDimension.GetNextTrial();
		}

		public override float GetPercentageKnown()
		{
            return wordDimension.GetPercentageKnown();
		}

        public override float GetCorrectPercentage()
        {
            return wordDimension.GetCorrectPercentage();
        }

        public override float GetCorrectPercentageWeighed()
        {
            return wordDimension.GetCorrectPercentageWeighed();
        }

        public override ContentType GetContentType()
        {
            return ContentType.Words;
        }
    
        public override void TrialFinished(ingame.TrialResult trialResult, int itemCount, int repeatCount)
        {
            // Always passes true as the second argument to the dimension's TrialFinished.
            wordDimension.TrialFinished(trialResult, true, itemCount, repeatCount);
        }

        public override void PlayerSelectedSomething(string selectedItem, float knowledgeChange, System.Collections.Generic.List<string> correctAnswersVisible, System.Collections.Generic.List<string> wrongAnswersVisible)
        {
            // Only the selected item and the knowledge change are forwarded; the lists of visible
            // correct and wrong answers are not passed on.
            this.wordDimension.PlayerSelectedSomething(selectedItem, knowledgeChange);
        }

        public override string PrintState()
        {
            return wordDimension.PrintState();
        }

        public override bool ContainsItem(string item)
        {
            return wordDimension.ContainsItem(item);
        }

        public override string GetName()
        {
            return wordDimension.GetName();
        }
        
        /// <summary>
        /// Returns grouping reached in current dimension.
        /// </summary>
        public override int GetReachedDimensionIndex() {
            // The reached grouping is the dimension's latest known dimension index.
            return wordDimension.GetLatestKnownDimensionIndex();
        }
    }
}
