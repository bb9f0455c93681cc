/*
 * Score bar updated once per trial through EndTrial, not through clicks; the click and remove
 * methods throw. Only CorrectOnFirst adds a point. With LIMITED_ALL_ANSWERS every finished trial
 * is counted as correct, so the bar then fills once per trial whatever the answer.
 */
using System;
using QuateVia.adaptation;

namespace QuateVia.ingame.scorebar
{
    public class ScoreBarSmooth : BaseScoreBar
    {
        public override void EndTrial(TrialResult result)
        {
            if (scoreMeterType == ScoreMeterType.LIMITED_ALL_ANSWERS)
            {
                result = TrialResult.CorrectOnFirst;
            }

            switch (result)
            {
                case TrialResult.Wrong:
                    break;

                case TrialResult.CorrectOnFirst:
                    CurrentValue++;
                    break;
                case TrialResult.Skipped:
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Only the two limited meter types are accepted. The maximum is the trial count, so a full
        /// bar means every trial scored.
        /// </summary>
        public override void Initialize(ScoreMeterType scoreMeterType, int trialCount)
        {
            switch (scoreMeterType)
            {
                case ScoreMeterType.LIMITED_CORRECT:
                case ScoreMeterType.LIMITED_ALL_ANSWERS:
                    correctBurst = GetComponentInChildren<ScoreBarParticleBurst>();
                    correctSlider = GetComponent<UnityEngine.UI.Slider>();
                    correctSlider.minValue = 0;
                    MaxValue = trialCount;
                    this.scoreMeterType = scoreMeterType;
                    CurrentValue = 0;
                    break;
                default:
                    throw new NotSupportedException();
            }
        }

        public override int GetScore()
        {
            return CurrentValue;
        }
        
        public override void CorrectClick(TrialResult trialResultBefore, TrialResult trialResultAfter)
        {
            throw new NotSupportedException();
        }

        public override void WrongClick(TrialResult trialResultBefore, TrialResult trialResultAfter)
        {
            throw new NotSupportedException();
        }

        public override void LevelFinished()
        {
        }

        public override void Remove()
        {
            throw new NotSupportedException();
        }

        
    }
}
