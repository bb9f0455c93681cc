/*
 * Holds card configuration: which categories and features are available, both starting at ALL, and
 * an optional list of blacklisted card IDs. It also defines a small reward struct pairing starting
 * coins with a treasure chest prefab name.
 */
using QuateVia.player;
using System;
using System.Collections.Generic;

namespace QuateVia.game
{
    public struct NewPlayerReward
    {
        public int initialCoins;
        public String initialTreasureChestPrefab;

        public NewPlayerReward(int coins, String treasureChestPrefab)
        {
            this.initialCoins = coins;
            this.initialTreasureChestPrefab = treasureChestPrefab;
        }
    }

    public class CardSettings
    {
        internal CardSettings()
        {
            this.availableCardCategories = CardCategory.ALL;
            this.availableCardFeatures = CardFeature.ALL;
        }

        public CardCategory availableCardCategories { get; internal set; }

        public CardFeature availableCardFeatures { get; internal set; }

        /// <summary>
        /// Stays null until BlacklistCardIDs is first called, so readers must handle null. Repeated
        /// IDs are appended again, not merged.
        /// </summary>
        public List<int> BlacklistedCardIDs { get; private set; }
        protected internal void BlacklistCardIDs(params int[] cardIDs)
        {
            if (BlacklistedCardIDs == null)
                BlacklistedCardIDs = new List<int>();
            BlacklistedCardIDs.AddRange(cardIDs);
        }
    }
}
