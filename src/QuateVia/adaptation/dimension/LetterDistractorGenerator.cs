/*
 * Chooses distractor letters for a letter trial and adjusts how many each letter gets.
 * GetDistractors reads the count stored in PlayerKnowledge, filters the dimension's letters,
 * optionally weights them, then draws. TrialFinished moves the stored count by one, so the next
 * call uses the new value.
 */
using System;
using System.Collections.Generic;
using QuateVia.adaptation.generaldimension;
using QuateVia.ingame;

namespace QuateVia.adaptation.dimension
{
	/// <summary>
	/// Gives other letters of the dimension as distractors, leaving out the target and the letters that must never
	/// be shown with it. The number of distractors per letter grows with correct answers and shrinks with wrong ones.
	/// </summary>
	public class LetterDistractorGenerator : DistractorGenerator
	{
		private int maxDistractors;
		private int forceDistractors;

		/// <summary>
		/// A positive forceDistractors replaces maxDistractors, so TrialFinished never raises the
		/// stored count above the forced number.
		/// </summary>
		public LetterDistractorGenerator(int maxDistractors, int forceDistractors)
		{
			this.maxDistractors = maxDistractors;
			this.forceDistractors = forceDistractors;
			if (forceDistractors > 0)
			{
				this.maxDistractors = forceDistractors;
			}
		}

		/// <summary>
		/// With no preference, each candidate letter is listed once and has the same chance of
		/// being drawn.
		/// </summary>
		public IList<TrialItem> GetDistractors(IList<ContentData> adjustedContentDimension, TrialItem target, ContentData content)
		{
			return GetDistractors(adjustedContentDimension, target, content, null);
		}

		/// <summary>
		/// With a poor recent correct percentage known letters are preferred as distractors, otherwise unknown ones.
		/// </summary>
		public IList<TrialItem> GetDistractors(IList<ContentData> adjustedContentDimension, TrialItem target, ContentData content, float percentage)
		{
			// Below the target percentage the preference is true and known letters are favoured;
			// otherwise unknown letters are favoured.
			return GetDistractors(adjustedContentDimension, target, content, (bool?)(percentage < GeneralDimension.target_correct_percentage_items));
		}

		private IList<TrialItem> GetDistractors(IList<ContentData> adjustedContentDimension, TrialItem target, ContentData content, bool? preferKnownDistractors)
		{
			// The stored count is capped by maxDistractors and overridden by a forced count. A
			// count below 1 is raised to 1 and written back.
			int distractorsCount = Math.Min(maxDistractors, PlayerKnowledge.GetDistractorsCount(content.content));
			if (forceDistractors > 0)
			{
				distractorsCount = forceDistractors;
			}
			if (distractorsCount < 1)
			{
				distractorsCount = 1;
				PlayerKnowledge.SetDistractorsCount(content.content, 1);
			}

			List<string> alternatives = new List<string>();
			for (int i = 0; i < adjustedContentDimension.Count; i++)
			{
				string letter = adjustedContentDimension[i].content;
				if (letter.EqualsIgnoreCase(target.RichText) || letter.EqualsIgnoreCase(content.content) || alternatives.Contains(letter))
				{
					continue;
				}
				if (content.forbiddenDistractors != null && content.forbiddenDistractors.Contains(letter.ToLower()))
				{
					continue;
				}
				alternatives.Add(letter);
				// A letter matching the preference is listed four times, so it is four times as
				// likely to be drawn. With 2 matching and 3 other letters the list has 11 entries.
				if (preferKnownDistractors.HasValue && preferKnownDistractors.Value == GeneralDimension.isKnown(letter))
				{
					for (int y = 0; y < 3; y++)
					{
						alternatives.Add(letter);
					}
				}
			}

			List<TrialItem> distractors = new List<TrialItem>();
			// Removing every copy of the drawn letter keeps the distractors distinct. With fewer
			// distinct letters than distractorsCount, fewer distractors are returned.
			for (int i = 0; i < distractorsCount && alternatives.Count > 0; i++)
			{
				string letter = alternatives[RandRange.RandInt(0, alternatives.Count)];
				alternatives.RemoveAll(a => a == letter);
				distractors.Add(new TrialItem(letter, letter, string.Empty));
			}
			return distractors;
		}

		public void TrialFinished(string target, TrialResult trialResult)
		{
			int distractorsCount = PlayerKnowledge.GetDistractorsCount(target);
			if (distractorsCount < 1)
			{
				distractorsCount = 1;
			}

			// A first-try correct answer adds one, up to maxDistractors. Any other result removes
			// one, down to 1. For example, a stored 3 with a max of 3 stays 3 after a correct
			// answer.
			if (trialResult == TrialResult.CorrectOnFirst)
			{
				if (distractorsCount < maxDistractors)
				{
					PlayerKnowledge.IncreaseDistractorsCount(target, 1);
				}
			}
			else if (distractorsCount > 1)
			{
				PlayerKnowledge.IncreaseDistractorsCount(target, -1);
			}
		}

		public int GetMaxDistractors()
		{
			return maxDistractors;
		}
	}
}
