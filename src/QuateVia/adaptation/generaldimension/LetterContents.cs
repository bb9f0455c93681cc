/*
 * Wraps one LetterDimension as the letters entry in the adaptation's contents, forwarding trials,
 * knowledge queries, results and state printing to it. When exactly one correct answer was
 * visible, a selection is also recorded in LetterKnowledge as that correct letter against the
 * chosen letter and the wrong ones shown.
 */
using UnityEngine;
using System.Collections.Generic;
using QuateVia.adaptation.dimension;
using QuateVia.ingame;
using QuateVia.Analysis;

namespace QuateVia.adaptation.generaldimension
{
    public class LetterContents : Contents
	{
		const ContentType contentType = ContentType.Letters;
	    LetterDimension letterDimension;
		
		public LetterContents(string fileName, int maxItems, int forceDistractors, TargetSelector targetSelector)
		{
			// The text comes from the resource list. The distractor generator gets maxItems - 1,
			// so the target plus its distractors fill maxItems, for example 6 items with 5
			// distractors.
			letterDimension = new LetterDimension(ContentType.Letters, "Letters", QuateVia.ResourceList.Instance.GetText(fileName), fileName, RequirementType.knowsNothing, new LetterDistractorGenerator(maxItems - 1, forceDistractors), 3, false, targetSelector);
		}

		public LetterContents(LetterDimension letterDimension)
		{
			this.letterDimension = letterDimension;
		}


		public override Trial GetNextTrial()
		{
			return letterDimension.GetNextTrial();
		}

		public override float GetPercentageKnown()
		{
			return letterDimension.GetPercentageKnown();
		}

		public override float GetCorrectPercentage()
		{
			return letterDimension.GetCorrectPercentage();
		}

		public override float GetCorrectPercentageWeighed()
		{
			return letterDimension.GetCorrectPercentageWeighed();
		}


		public int GetKnownItemsCount()
		{
			// This counts the dimension's items that GeneralDimension.IsKnown accepts.
			int knownItems = 0;
			int len = letterDimension.difficultyAdjustedContent.Count;
			for (int i = 0; i < len; i++)
			{
				ContentData content = letterDimension.difficultyAdjustedContent[i];
				if (GeneralDimension.IsKnown(content))
					knownItems++;
			}
			return knownItems;
		}

		public override ContentType GetContentType()
		{
			return ContentType.Letters;
		}

		public override void TrialFinished(TrialResult trialResult, int itemCount, int repeatCount)
		{	
			letterDimension.TrialFinished(trialResult, true, itemCount, repeatCount);
		}

		public override void PlayerSelectedSomething(string selectedItem, float knowledgeChange, List<string> correctAnswersVisible, List<string> wrongAnswersVisible)
		{
			letterDimension.PlayerSelectedSomething(selectedItem, knowledgeChange);
			// The confusion record needs a single correct answer to pair the selection with.
			if (correctAnswersVisible.Count == 1){
				LetterKnowledge.addItemKnowledge(correctAnswersVisible[0], selectedItem, wrongAnswersVisible);
			}
		}


		public override string PrintState()
		{
			return letterDimension.PrintState();
		}

		public override bool ContainsItem(string item)
		{
			return letterDimension.ContainsItem(item);
		}

		public override string GetName()
		{
			return letterDimension.GetName();
		}
		public List<ContentData> getContentData() {
			// This returns the dimension's own list, so changes to it affect the dimension.
			return letterDimension.difficultyAdjustedContent;
		}

		public override int GetReachedDimensionIndex()
		{
			return letterDimension.GetLatestKnownDimensionIndex();
		}
	}
}
