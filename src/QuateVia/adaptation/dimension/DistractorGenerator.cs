/*
 * Contract for picking distractor trial items for a target from content data, optionally with a
 * percentage, for taking each trial result by target string, and for reporting a maximum
 * distractor count.
 */
using System.Collections.Generic;
using QuateVia.ingame;

namespace QuateVia.adaptation.dimension
{
	public interface DistractorGenerator
	{
		IList<TrialItem> GetDistractors(IList<ContentData> adjustedContentDimension, TrialItem target, ContentData content, float percentage);
		IList<TrialItem> GetDistractors(IList<ContentData> adjustedContentDimension, TrialItem target, ContentData content);
		void TrialFinished(string target, TrialResult trialResult);
		int GetMaxDistractors();
	}
}
