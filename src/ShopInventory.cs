/*
 * Describes what one shop sells and tracks how often the player has advanced each shop. The card
 * list starts from a static cache of every card's info, loaded from CardsMap on first use. It is
 * then narrowed by this inventory's category and feature masks, cut by the blacklist, extended by
 * the whitelist, and optionally sorted with CARD_COMPARER. Each read returns a new list, so
 * callers may reorder or edit it. Shop progress is a per-name counter kept in the player's
 * progress settings; GetShopProgress reads it and AdvanceShopProgress raises it.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using QuateVia;
using QuateVia.game;
using QuateVia.player;
using UnityEngine;

public class ShopInventory : MonoBehaviour
{
    public class CardComparer : IComparer<CardInfo>
    {
        /// <summary>
        /// Unlocked cards come before locked ones, then cards are ordered by category, sorting
        /// category, and price. For example, two unlocked cards of the same category and sorting
        /// category compare by price alone.
        /// </summary>
        public int Compare(CardInfo card1, CardInfo card2)
        {
            if (!card1.locked && card2.locked)
                return -1;
            else if (card1.locked && !card2.locked)
                return 1;
            else if (card1.cardCategory == card2.cardCategory)
            {
                if (card1.sortingCategory == card2.sortingCategory)
                {
                    return (card1.price).CompareTo(card2.price);
                }
                else
                {
                    return (card1.sortingCategory).CompareTo(card2.sortingCategory);
                }
            }

            return (card1.cardCategory).CompareTo(card2.cardCategory);
        }
    }

    public static readonly CardComparer CARD_COMPARER = new CardComparer();

    /// <summary>
    /// -1 sets every flag bit, so by default any category and any feature passes the filter.
    /// </summary>
    public CardCategory categories = (CardCategory)(-1);
    public CardFeature features = (CardFeature)(-1);
    [Tooltip("Blacklist card IDs to exclude them from the shop, no matter what settings.")]
    public List<int> blacklistedCardIDs;
    [Tooltip("Whitelist card IDs to include them in the shop, no matter what settings.")]
    public List<int> whitelistedCardIDs;

    /// <summary>
    /// This cache is shared by every inventory and is filled once. Nothing here refreshes it.
    /// </summary>
    private static List<CardInfo> cachedCards;

    public List<CardInfo> FilteredCards
    {
        get
        {
            return GatherCards();
        }
    }

    public List<CardInfo> FilteredNonSortedCards
    {
        get
        {
            return GatherCards(false);
        }
    }

    private List<CardInfo> GatherCards(bool sort = true)
    {
        // Since skipCache is always false, the first loaded list always becomes the cache.
        bool skipCache = false;
        var all = cachedCards;

        if (all == null)
        {
            // The ref call fills all when the cache is still empty.
            CardsMap.Instance.GetFilteredCardInfoList(ref all);

            if (!skipCache)
                cachedCards = all;
        }

        var filtered = FilterCards(all);

        if (sort)
            filtered = SortCards(filtered);

        return filtered;
    }

    public static List<CardInfo> ApplyCardFilters(List<CardInfo> cards, CardCategory categories, CardFeature features)
    {
        var filtered = new List<CardInfo>(cards);
        // A card's category must share at least one bit with the mask. Its features must share a
        // bit with the feature mask and must not include NotForSale.
        filtered.RemoveAll((c) => (c.cardCategory & categories) == 0);
        
        if (filtered.Count > 0)
        {
            filtered.RemoveAll((c) => (c.features & features) == 0 || (c.features & CardFeature.NotForSale) == CardFeature.NotForSale);
        }

        return filtered;
    }

    private List<CardInfo> FilterCards(List<CardInfo> cards)
    {
        var filtered = ApplyCardFilters(cards, categories, features);

        // Blacklist some cards from the shop
        //
        if (blacklistedCardIDs != null && blacklistedCardIDs.Count > 0)
        {
            // Walking backwards keeps the remaining indices valid as entries are removed.
            for (int i = filtered.Count - 1; i >= 0; i--)
            {
                if (blacklistedCardIDs.Contains(filtered[i].prefabID))
                    filtered.RemoveAt(i);
            }
        }

        // Whitelist some cards to the shop
        //
        if (whitelistedCardIDs != null && whitelistedCardIDs.Count > 0)
        {
            for (int i = 0; i < whitelistedCardIDs.Count; i++)
            {
                var id = whitelistedCardIDs[i];
                // The lookup searches the full unfiltered list, so a whitelisted card bypasses
                // both masks, the NotForSale check, and the blacklist applied above.
                var card = cards.Find((c) => c.prefabID == id);

                // A prefabID that differs from id means no card in the list has that ID.
                if (card.prefabID != id)
                {
                    Debug.LogWarning("Whitelisted card ID " + id + " was not found in CardsMap!");
                    continue;
                }

                // Skips cards that the filters had already kept.
                if (filtered.Contains(card))
                    continue;

                filtered.Add(card);
            }
        }

        return filtered;
    }

    private List<CardInfo> SortCards(List<CardInfo> cards)
    {
        // Sorts a copy and leaves the filtered list unchanged.
        var sortedCards = new List<CardInfo>(cards);
        sortedCards.Sort(CARD_COMPARER);

        return sortedCards;
    }

    // Only changes in memory. Saved when player saves progress.
    public static int AdvanceShopProgress(string shopName)
    {
        var progress = PlayerHandler.CurrentPlayer.progress;
        // The settings hold a dictionary keyed by shop name. The first advance of a shop stores 1,
        // and each later one adds 1.
        var data = progress.GetSetting(ProgressID.shopProgressData, new Dictionary<string, int>());
        int result = 0;

        if (data.ContainsKey(shopName))
        {
            result = data[shopName] + 1;
        }
        else
        {
            result = 1;
        }

        data[shopName] = result;
        // The dictionary is written back under the same progress ID after the update.
        progress.SetSetting(ProgressID.shopProgressData, data);

        if (Game.IsDebugBuild)
        {
            Debug.Log(" - Advanced shop progress for " + shopName + " TO " + result);
        }

        return result;
    }

    /// <summary>
    /// Returns 0 for a shop that has never been advanced. ShopContents raises this to at least 1
    /// before using it.
    /// </summary>
    public static int GetShopProgress(string shopName)
    {
        var progress = PlayerHandler.CurrentPlayer.progress;
        var data = progress.GetSetting(ProgressID.shopProgressData, new Dictionary<string, int>());
        if(data.ContainsKey(shopName))
        {
            return data[shopName];
        }
        return 0;
    }
}
