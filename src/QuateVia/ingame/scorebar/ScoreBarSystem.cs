/*
 * Contract for a score bar: it is initialized with a meter type and a trial count, then fed each
 * trial's result and each click with the trial result before and after that click, and finally
 * told when the level has finished.
 */
using QuateVia.adaptation;

namespace QuateVia.ingame.scorebar
{
    public interface ScoreBarSystem
    {
        void Initialize(ScoreMeterType scoreMeterType, int trialCount);

        void EndTrial(TrialResult result);

        void Remove();
        
        int GetScore();
        
        void CorrectClick(TrialResult trialResultBefore, TrialResult trialResultAfter);

        void WrongClick(TrialResult trialResultBefore, TrialResult trialResultAfter);

        void UndeterminedTrial();

        void LevelFinished();

        bool scoreBarActsAsReplayButton { get; }
        void PlayVictorySequence();
    }
}
