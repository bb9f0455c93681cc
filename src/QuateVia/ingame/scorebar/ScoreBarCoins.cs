/*
 * Coin score bar that reacts to each click. A correct click moves the bonus and adds a coin, and
 * the bar's maximum grows once the count nears it. A wrong click takes a coin away. When the level
 * finishes, the final count is saved for the level. Initialize reads those saved counts back
 * through GetBonusLimit to set the bonus limit and a starting maximum of 1.5 times that limit.
 */
using System;
using QuateVia.adaptation;
using QuateVia.game;
using QuateVia.player;
using UnityEngine;

namespace QuateVia.ingame.scorebar
{
    public class ScoreBarCoins : BaseCoinBar
    {
        private string _levelName;

        public string LevelName
        {
            get { return _levelName; }
            set { _levelName = value; }
        }

        public override void CorrectClick(TrialResult trialResultBefore, TrialResult trialResultAfter)
        {
            // The bonus gets the value the count will have after this click, which is why the
            // increment comes last.
            coinBonus.UpdateCorrect(CurrentValue + 1);

            // For example, with MaxValue 9 and CurrentValue 6, the check 6 >= 6 holds, so the
            // maximum becomes 14 before the count goes up to 7.
            if (CurrentValue >= MaxValue - 3) // Start to show overcreased value by 3
            {
                MaxValue += 5;
            }

            CurrentValue++; // Must be last so bonus value is correct for cloning..
        }

        public override void WrongClick(TrialResult trialResultBefore, TrialResult trialResultAfter)
        {
            CurrentValue--;
        }

        /// <summary>
        /// Averages up to the last two saved counts for the level with integer division, then adds
        /// 1. For example, saved counts [5, 8, 7] give (7 + 8) / 2 = 7, so the method returns 8.
        /// </summary>
        int GetBonusLimit(string levelName)
        {
            var taskCoinCount = PlayerHandler.CurrentPlayer.progress.GetTaskCoinCount(levelName);
            int numLastResults = 0;
            int taskCoinCountSum = 0;
            int lastResultCount = 2;
            if (taskCoinCount != null && taskCoinCount.Count > 0)
            {
                for (int i = taskCoinCount.Count - 1; i >= Math.Max(0, taskCoinCount.Count - lastResultCount); i--)
                {
                    taskCoinCountSum += taskCoinCount[i];
                    numLastResults++;
                }
            }

            int averageBonusCoins = 0;
            if (numLastResults > 0)
            {
                averageBonusCoins = taskCoinCountSum / numLastResults;
            }

            // With no history, or an average of zero or less, a per-game default is used. Names
            // are compared ignoring case, and an unmatched name falls back to 4, which returns 5.
            if (averageBonusCoins <= 0)
            {
                averageBonusCoins = 4;

                if (levelName.Equals("Frogger", StringComparison.InvariantCultureIgnoreCase))
                {
                    averageBonusCoins = 11;
                }
                else if (levelName.Equals("BubbleGame", StringComparison.InvariantCultureIgnoreCase))
                {
                    averageBonusCoins = 9;
                }
                else if (levelName.Equals("SyllableMemory", StringComparison.InvariantCultureIgnoreCase))
                {
                    averageBonusCoins = 8;
                }
                else if (levelName.Equals("Invaders", StringComparison.InvariantCultureIgnoreCase))
                {
                    averageBonusCoins = 8;
                }
                else if (levelName.Equals("SyllableClassic", StringComparison.InvariantCultureIgnoreCase))
                {
                    averageBonusCoins = 8;
                }
                else if (levelName.Equals("RobotGame", StringComparison.InvariantCultureIgnoreCase))
                {
                    averageBonusCoins = 5;
                }
                else if (levelName.Equals("ClassicGame", StringComparison.InvariantCultureIgnoreCase))
                {
                    averageBonusCoins = 4;
                }
                else if (levelName.Equals("TreeGame", StringComparison.InvariantCultureIgnoreCase))
                {
                    averageBonusCoins = 3;
                }
                else if (levelName.Equals("categories", StringComparison.InvariantCultureIgnoreCase))
                {
                    averageBonusCoins = 4;
                }
                else if (levelName.Equals("queue", StringComparison.InvariantCultureIgnoreCase))
                {
                    averageBonusCoins = 3;
                }
                else if (levelName.Equals("lexicalCorrect", StringComparison.InvariantCultureIgnoreCase))
                {
                    averageBonusCoins = 3;
                }
                else if (levelName.Equals("lexicalIncorrect", StringComparison.InvariantCultureIgnoreCase))
                {
                    averageBonusCoins = 3;
                }
            }

            return averageBonusCoins + 1;
        }

        public override void LevelFinished()
        {
            // The saved value feeds GetBonusLimit the next time this level starts.
            PlayerHandler.CurrentPlayer.progress.SaveTaskCoinCount(_levelName, CurrentValue);
        }

        public override void Initialize(ScoreMeterType meterType, int trialCount)
        {
            // Without a trial-game module the level name is empty, so GetBonusLimit returns the
            // default of 5. A current player must still exist.
            BaseTrialGame btg = GameModule.FindModule<BaseTrialGame>();

            if (btg != null)
            {
                LevelName = btg.currentLevel.LevelName;
            }
            else
            {
                LevelName = string.Empty;
            }


            if (coinBonus == null)
            {
                coinBonus = transform.GetComponent<CoinBonus>();
            }

            correctBurst = GetComponentInChildren<ScoreBarParticleBurst>();
            correctSlider = GetComponent<UnityEngine.UI.Slider>();
            correctSlider.minValue = 0;
            scoreMeterType = meterType;
            CurrentValue = 0;
            coinBonus.ShowBonusValue = GameSettings.ShowCoinBonusValue;

            BonusLimit = GetBonusLimit(_levelName);
            // The result is truncated: a limit of 8 gives a maximum of 12, and a limit of 5 gives
            // 7.
            MaxValue = (int) (BonusLimit * 1.5f);

            coinBonus.PositionCoin(MaxValue);
        }
        
        /// <summary>
        /// This bar only updates through clicks, so the per-trial and remove calls throw.
        /// </summary>
        public override void EndTrial(TrialResult result)
        {
            throw new NotSupportedException();
        }
        
        public override void Remove()
        {
            throw new NotSupportedException();
        }

        public override int GetScore()
        {
            return CurrentValue;
        }
    }
}
