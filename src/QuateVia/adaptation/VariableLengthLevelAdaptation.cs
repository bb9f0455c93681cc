using QuateVia.ingame;

namespace QuateVia.adaptation
{
    /// <summary>
    /// Trials as in PseudoRandomAdaptation, but the level is as long as the player needs: a wrong answer does not use
    /// up a trial and its target is asked again later, until the level has reached maximumTrialCount trials (if set).
    /// </summary>
    public class VariableLengthLevelAdaptation : PseudoRandomAdaptation
    {
        public VariableLengthLevelAdaptation()
        {
        }

        public override void TrialFinished(TrialResult trialResult, int answerClickedTimes)
        {
            // The base class handles the result first, so the checks below see its updated counts.
            base.TrialFinished(trialResult, answerClickedTimes);
            if (trialResult != TrialResult.Wrong)
            {
                return;
            }
            int maximumTrialCount = levelSettings.adaptationSettings.maximumTrialCount;
            // Once the cap is reached, a wrong target is not asked again.
            if (maximumTrialCount > 0 && trialsShown + trialsLeft >= maximumTrialCount)
            {
                return;
            }
            if (!levelSettings.adaptationSettings.CountOnlyCorrectTrialsForLevelEnding)
            {
                trialsLeft++;
            }
            // The index is at least 1 when the queue has items, so the failed target is not put
            // first. An empty queue takes it at 0.
            targetQueue.Insert(RandRange.RandInt(System.Math.Min(1, targetQueue.Count), targetQueue.Count + 1), previousTarget);
        }
    }
}
