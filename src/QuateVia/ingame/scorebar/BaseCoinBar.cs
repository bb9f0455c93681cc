/*
 * Adds a CoinBonus marker to the score bar and keeps it placed against the bar's maximum. The
 * marker is repositioned whenever the value actually changes, or when the bonus limit is set,
 * after the limit and its label have been updated.
 */
using UnityEngine;
using QuateVia.ingame;

namespace QuateVia.ingame.scorebar
{
    public abstract class BaseCoinBar : BaseScoreBar
    {
        [SerializeField]
        protected CoinBonus coinBonus;

        public override int CurrentValue
        {
            get
            {
                return base.CurrentValue;
            }
            set
            {
                if (value != CurrentValue)
                {
                    base.CurrentValue = value;
                    coinBonus.PositionCoin(MaxValue);
                }
            }
        }

        public int BonusLimit
        {
            get { return coinBonus.BonusLimit; }
            set
            {
                coinBonus.BonusLimit = value;
                coinBonus.PositionCoin(MaxValue);
            }
        }


    }

}
