
/*
 * Shop configuration that defaults to Dynamic progress, a price multiplier of 1 and a dynamic
 * limit of 0.5.
 */
namespace QuateVia.game
{
    public class ShopSettings
    {
        /// <summary>
        /// Custom has the same underlying value as PassedLevelsPercentage, so the two compare
        /// equal.
        /// </summary>
        public enum ProgressType { PassedLevelsPercentage, Dynamic, Custom = PassedLevelsPercentage }

        public ProgressType progressType;
        public bool showLockedItems;

        internal ShopSettings()
        {
            this.progressType = ProgressType.Dynamic;
            this.shopPriceMultiplier = 1f;
            this.dynamicLimit = 0.5f;
        }

        public float dynamicLimit
        {
            get;
            internal set;

        }
        public float shopPriceMultiplier
        {
            get;
            internal set;
        }
    }
}
