/*
 * Two-slider score bar for the LIMITED_CORRECT_VS_WRONG meter type; any other type throws in
 * Initialize. Correct answers raise the main count. Wrong answers raise a separate grey slider and
 * lower the bonus target. Both count only when the trial had no earlier result, so repeated clicks
 * on the same task do not count twice.
 */
using System;
using QuateVia.adaptation;
using UnityEngine;

namespace QuateVia.ingame.scorebar
{
    public class ScoreBarDouble : BaseCoinBar
    {
        // Grey bar
        public ScoreBarParticleBurst wrongBurst;
        public UnityEngine.UI.Slider wrongSlider;
        
        public override void CorrectClick(TrialResult trialResultBefore, TrialResult trialResultAfter)
        {

            // The count rises only for a first result, but the bonus is updated on every correct
            // click.
            if (trialResultBefore ==TrialResult.Undetermined)
            {
                CurrentValue++;            
            }

            // Only reset for new correct answers (not if already eg. increased from clicking correct, then clicking correct again on the same task)
            coinBonus.UpdateCorrect(CurrentValue);
        }

        public override void WrongClick(TrialResult trialResultBefore, TrialResult trialResultAfter)
        {
            // Only count wrongs if this is the first attempt
            if (trialResultBefore == TrialResult.Undetermined)
            {
                
                // The grey slider counts wrong first attempts independently of CurrentValue.
                wrongSlider.value++;
                if (ShowHighlights)
                {
                    wrongBurst.Burst(Highlight.HighlightType.WRONG);
                }

                // The bonus gets the number of trials still able to score. For example, MaxValue
                // 10 with 3 wrong answers gives 7.
                coinBonus.UpdateWrong(MaxValue - Mathf.RoundToInt(wrongSlider.value));
            }
        }

        public override void Initialize(ScoreMeterType scoreMeterType, int trialCount)
        {
            if (scoreMeterType== ScoreMeterType.LIMITED_CORRECT_VS_WRONG)
            {



                // This object needs children named "CorrectSlider" and "WrongSlider". Components
                // already assigned in the inspector are kept.
                Transform left = transform.Find("CorrectSlider");
                Transform right = transform.Find("WrongSlider");


                if (correctBurst == null)
                {
                    correctBurst = left.GetComponentInChildren<ScoreBarParticleBurst>();
                }

                if (correctSlider == null)
                {
                    correctSlider = left.GetComponent<UnityEngine.UI.Slider>();
                }

                correctSlider.minValue = 0;
                MaxValue = trialCount;
                this.scoreMeterType = scoreMeterType;
                CurrentValue = 0;

                if (wrongBurst == null)
                {
                    wrongBurst = right.GetComponentInChildren<ScoreBarParticleBurst>();
                }

                if (wrongSlider == null)
                {
                    wrongSlider = right.GetComponent<UnityEngine.UI.Slider>();
                }

                // The grey slider copies the correct slider's maximum, so both bars use the same
                // scale.
                wrongSlider.maxValue = correctSlider.maxValue;

                if (coinBonus == null)
                {
                    coinBonus = GetComponent<CoinBonus>();
                }

                // Small levels need every trial correct for the bonus. For example, 4 trials give
                // a limit of 4, while 10 trials give 7.
                if (MaxValue <= 4)
                {
                    coinBonus.BonusLimit = MaxValue;
                }
                else
                {
                    coinBonus.BonusLimit = (MaxValue - 3);
                }

                coinBonus.PositionCoin(MaxValue);

            }
            else
            {
                throw new NotSupportedException();
            }
        }

        public override int GetScore()
        {
            return CurrentValue;
        }

        /// <summary>
        /// Nothing is saved at the end of a level, unlike the coin bar.
        /// </summary>
        public override void LevelFinished()
        {
        }

        public override void Remove()
        {
            throw new NotSupportedException();
        }

        public override void EndTrial(TrialResult result)
        {
            throw new NotSupportedException();
        }
    }
}
