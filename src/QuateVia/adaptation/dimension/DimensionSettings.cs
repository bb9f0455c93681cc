/*
 * Holds per-level dimension configuration: settings for the general dimension adaptation, limits
 * that cap which dimension index each content type may reach, and triggers that change player
 * progress once reached. Limits and triggers are added one at a time and their lists are created
 * on first add. GetLatestAllowedDimension uses GetLimitsForContent to find the tightest active
 * limit, and ApplyTriggers checks each trigger against a GeneralDimensionAdaptation and the
 * current player's progress.
 */
using System;
using System.Collections.Generic;
using QuateVia;
using QuateVia.player;
using QuateVia.ingame;
using QuateVia.adaptation.generaldimension;
using QuateVia.adaptation;

namespace QuateVia.adaptation.dimension
{
	public class DimensionSettings
	{

        public RequirementType generalDimensionContentRequirement;

        public float generalDimensionLettersOnlyLimit = 0.4f;

        public bool generalDimensionShowLearnedLetters = false;

		public float minSyllableContentsChance = 0.0f;

        /// <summary>
        /// Null until the first AddDimensionTrigger call.
        /// </summary>
        List<DimensionTrigger> dimensionTriggers;

        /// <summary>
        /// Null until the first AddDimensionLimit call.
        /// </summary>
        List<DimensionLimit> dimensionLimits;

        public DimensionSettings()
		{
		}

        /// <summary>
        /// Returns null when no limits were added at all, but an empty list when limits exist and
        /// none target this content type.
        /// </summary>
        public List<DimensionLimit> GetLimitsForContent(ContentType contentType)
        {
            if (dimensionLimits == null || dimensionLimits.Count <= 0)
            {
                return null;
            }

            List<DimensionLimit> returns = new List<DimensionLimit>();

            foreach (DimensionLimit dl in dimensionLimits)
            {
                if (dl.targetContent == contentType)
                {
                    returns.Add(dl);
                }
            }
            return returns;

        }

        // Returns the most limiting active dimension limit
        public int GetLatestAllowedDimension(ContentType contentType)
        {
            // Only active limits count, and the smallest index wins: active limits of 5 and 3 give
            // 3. With no active limit the result is -1, which callers must read as no limit.
            List<DimensionLimit> tmp = GetLimitsForContent(contentType);
            int minLimit = -1;
            if (tmp != null && tmp.Count > 0)
            {
                foreach (DimensionLimit dl in tmp)
                {
                    if (dl.isActive())
                    {
                        if (minLimit < 0 || dl.dimensionLimitIndex < minLimit)
                        {
                            minLimit = dl.dimensionLimitIndex;
                        }
                        
                    }
                }
            }

            return minLimit;

        }

        public void ApplyTriggers(GeneralDimensionAdaptation gda)
        {
            if (dimensionTriggers == null || dimensionTriggers.Count <= 0)
            {
                return;
            } 

            // A trigger already recorded by name in the player's progress is skipped, so each
            // trigger is applied at most once per player.
            foreach (DimensionTrigger trig in dimensionTriggers)
            {
                PlayerProgress prog = PlayerHandler.CurrentPlayer.progress;

                if (prog.CheckTriggers(ProgressID.adaptationTrigger, trig.name))
                {
                    continue;
                }

                if (trig.triggerReached(gda))
                {
                    trig.applyTrigger(prog);
                }
            }
        }

        public void AddDimensionLimit(DimensionLimit limit)
        {
            if (dimensionLimits == null)
            {
                dimensionLimits = new List<DimensionLimit>();
            }

            dimensionLimits.Add(limit);
        }

        public void AddDimensionTrigger(DimensionTrigger trigger)
        {
            if (dimensionTriggers == null)
            {
                dimensionTriggers = new List<DimensionTrigger>();
            }

            dimensionTriggers.Add(trigger);
        }

        /// <summary>
        /// Only syllable content is supported; any other content type throws.
        /// </summary>
        public void SetMinContentChance(ContentType contentType, float minChance)
        {
            if (contentType == ContentType.Syllables)
            {
                minSyllableContentsChance = minChance;
            }
            else
            {
                throw new System.NotImplementedException();
            }
        }
    }
}
