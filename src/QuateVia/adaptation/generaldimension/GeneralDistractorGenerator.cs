/*
 * Chooses distractors for a target item and adapts a per-item distractor count kept in
 * PlayerKnowledge. Each first-try correct trial raises the count by one up to the cap, any other
 * result lowers it, and it never goes below 1. GetDistractors builds a weighted pool from the
 * item's instances and its listed distractors, then draws from it without replacement.
 */
using QuateVia.adaptation.dimension;
using QuateVia.ingame;
using System;
using System.Collections.Generic;

namespace QuateVia.adaptation.generaldimension
{
    public class GeneralDistractorGenerator : global::QuateVia.adaptation.dimension.DistractorGenerator
    {
        readonly int forceDistractors;
        const bool preferSimilarDistractors = true;
        int maxDistractorsCount = 4;

        /// <summary>
        /// A positive forceDistractors sets both the cap and, in GetDistractors, the exact count.
        /// Otherwise the cap is 4.
        /// </summary>
        public GeneralDistractorGenerator(int forceDistractors)
        {
            this.forceDistractors = forceDistractors;
            if (forceDistractors > 0)
                maxDistractorsCount = forceDistractors;
        }

        public void TrialFinished(string structure, TrialResult trialResult)
        {
            // A stored count below 1 is treated as 1.
            int distractorsCount = PlayerKnowledge.GetDistractorsCount(structure);
            if (distractorsCount < 1)
                distractorsCount = 1;

            if (trialResult == TrialResult.CorrectOnFirst)
            {
                if (distractorsCount < maxDistractorsCount)
                    PlayerKnowledge.IncreaseDistractorsCount(structure, 1);
            }
            else
            {
                if (distractorsCount > 1)
                    PlayerKnowledge.IncreaseDistractorsCount(structure, -1);
            }
        }

		public IList<TrialItem> GetDistractors(IList<ContentData> adjustedContentDimension, TrialItem target, ContentData content, float percentage)
        {
            // The stored count is clamped to the cap and overridden by forceDistractors. A value
            // below 1 is repaired to 1 in storage too.
            int distractorsCount = PlayerKnowledge.GetDistractorsCount(content.content);
            distractorsCount = Math.Min(maxDistractorsCount, distractorsCount);

            //Get number of distractors from setting
            if (forceDistractors > 0)
                distractorsCount = forceDistractors;

            if (distractorsCount < 1)
            {
                distractorsCount = 1;
                PlayerKnowledge.SetDistractorsCount(content.content, 1);
            }

			const bool randomize = false;
			// Because randomize is false, known distractors are preferred while the percentage is
			// below the target, and unknown ones are preferred otherwise.
			bool preferKnownDistractors = !randomize && percentage < GeneralDimension.target_correct_percentage_items;

            List<string> alternatives = new List<string>();
            //Add distractors to pool
            for (int i = 0; i < content.instances.Count; i++)
            {
                // Each instance other than the target (compared case-insensitively) enters once.
                // It gets 3 extra copies when its known state matches the preference, and 3 more
                // when unknown items are preferred and the target starts with its first character,
                // so it can end up with 7 entries.
                string distractor = content.instances[i];
                if (!distractor.EqualsIgnoreCase(target.RichText) && !alternatives.Contains(distractor))
                {
                    alternatives.Add(distractor);

					//Add prefered distractors multiple times to pool
					if (preferKnownDistractors == GeneralDimension.isKnown(distractor))
					{
                        for (int y = 0; y < 3; y++)
                            alternatives.Add(distractor);
                    }

					//add more distractors if target duplicates first letter of syllable/word
					if (!preferKnownDistractors && target.RichText.StartsWith(distractor.Substring(0,1)))
                    {
                        for (int y = 0; y < 3; y++)
                            alternatives.Add(distractor);
                    }
				}
            }

			if (content.distractors != null)
			{
				for (int i = 0; i < content.distractors.Count; i++)
				{
					string distractor = content.distractors[i];
					// Listed distractors get only the first-character weighting, with 2 extra
					// copies.
					if (!distractor.EqualsIgnoreCase(target.RichText) && !alternatives.Contains(distractor))
					{
						alternatives.Add(distractor);

						//add more distractors if target duplicates first letter of syllable/word
						if (!preferKnownDistractors && target.RichText.StartsWith(distractor.Substring(0, 1)))
						{
							for (int y = 0; y < 2; y++)
								alternatives.Add(distractor);
                       	}
					}
				}
			}

            List<TrialItem> distractors = new List<TrialItem>();
            // After each pick, every case-insensitive copy of it is removed so no distractor
            // repeats. Fewer than distractorsCount are returned when the pool runs out.
            for (int i = 0; i < distractorsCount && alternatives.Count > 0; i++)
            {
                int index = RandRange.RandInt(0, alternatives.Count);
                string distractorContent = alternatives[index];
                alternatives.RemoveAt(index);
                for (int a = alternatives.Count - 1; a >= 0; a--)
                {
                    string str = alternatives[a];
                    if (str.EqualsIgnoreCase(distractorContent))
                        alternatives.RemoveAt(a);
                }

                TrialItem distractor = new TrialItem(distractorContent, distractorContent, string.Empty);
                distractors.Add(distractor);
            }

            return distractors;
        }

        public IList<TrialItem> GetDistractors(IList<ContentData> adjustedContentDimension, TrialItem target, ContentData content)
        {
            // Passing the target percentage itself makes the "below target" test false, so unknown
            // distractors are preferred.
            return GetDistractors(adjustedContentDimension, target, content, GeneralDimension.target_correct_percentage_items);
        }

        public int GetMaxDistractors()
        {
            return maxDistractorsCount;
        }
    }
}
