/*
 * Builds the shop's visible cards from one inventory and keeps their price colours in step with
 * the player's coins. Reload first picks the CardInfo entries to offer, then a coroutine skips
 * cards the player already owns permanently, instantiates one ShopCard per remaining entry, fills
 * it in, wires its click event, notifies ShopCardsChangedListeners, and finally calls
 * avatarSync.Init so the scroll sync measures the new content. The picking depends on the
 * inventory and on the shop settings. An inventory open to every category and feature uses its
 * sorted filtered list as it is. Otherwise, Dynamic mode draws a seeded random mix of affordable
 * and slightly too expensive cards, scaled by the shop's progress. Custom mode unlocks a share of
 * each category according to level progress. Coin changes recolour the tags through a subscription
 * held from Awake to OnDestroy.
 */
using System.Collections.Generic;
using QuateVia;
using QuateVia.game;
using QuateVia.levels;
using QuateVia.player;
using UnityEngine;
using Debug = UnityEngine.Debug;

/// <summary>
/// Logic: Sets items up only for player to see. Also sets attributes associated to these items.
/// </summary>
public class ShopContents : MonoBehaviour
{
    public delegate void ShopCardsChangedDelegate(List<ShopCard> cards);
    /// <summary>
    /// Raised with the whole current list once partway through generation and again when all cards
    /// are built.
    /// </summary>
    public event ShopCardsChangedDelegate ShopCardsChangedListeners;

    public delegate void ShopCardClickedDelegate(ShopCard card);
    /// <summary>
    /// Raised from each card's button with that card.
    /// </summary>
    public event ShopCardClickedDelegate ShopCardClickedListeners;

    [SerializeField]
    private ShopCard m_cardPrefab;
    /// <summary>
    /// This field is not serialized, so code must assign it before Reload. GetInventoryCards reads
    /// it without a null check.
    /// </summary>
    [System.NonSerialized]
    public ShopInventory inventoryPrefab;
    public AvatarSyncWithScrollBar avatarSync;
    private HashRandom random;

    public List<ShopCard> currentCards { get; private set; }

    public string InventoryPrefabName {
        // Returns the prefab's name, or an empty string when no inventory is set. The name keys
        // both the shop progress lookup and the random seed.
        get { return (inventoryPrefab != null) ? inventoryPrefab.name : string.Empty; }
    }

    void Awake()
    {
        // The handler added here must be removed in OnDestroy, or the player's progress would keep
        // calling into a destroyed shop.
        PlayerHandler.CurrentPlayer.progress.CoinCountChangeListener += CoinsChanged;
    }

    void OnDestroy()
    {
        PlayerHandler.CurrentPlayer.progress.CoinCountChangeListener -= CoinsChanged;
    }

    void CoinsChanged(int amount)
    {
        ColorizePriceTags();
    }

    public void Reload()
    {
        var cards = GetInventoryCards();
        // The choice of cards happens right away. Creating the card objects is left to the
        // coroutine, which starts a frame later.
        StartCoroutine(GenerateInventoryCardObjects(cards));
    }

    private List<CardInfo> GetInventoryCards()
    {
        // Casting -1 sets every flag bit, which is ShopInventory's default. Such an inventory
        // skips both progress modes, and only its prices are converted.
        if (inventoryPrefab.categories == (CardCategory)(-1) &&
            inventoryPrefab.features == (CardFeature)(-1))
        {
            var cards = inventoryPrefab.FilteredCards;
            ConvertCardPrices(cards);
            return cards;
        }

        List<CardInfo> cfCards = new List<CardInfo>(inventoryPrefab.FilteredNonSortedCards);
        var result = new List<CardInfo>();

        if (GameSettings.shopSettings.progressType == ShopSettings.ProgressType.Dynamic)
        {
            string shopName = InventoryPrefabName;
            // The floor of 1 means a shop that has never been advanced still draws one round of
            // cards.
            int shopProgress = Mathf.Max(1, ShopInventory.GetShopProgress(shopName));
            int shopNameHash = shopName.GetHashCode();

            // The random generator is re-seeded from the player ID and the shop name's hash on
            // every reload, rather than continuing its previous sequence.
            if (random == null)
                random = new HashRandom((int)PlayerHandler.CurrentPlayer.playerID, shopNameHash, 0);
            else
                random.Reset(shopNameHash, 0);

            // Sorting by price ascending before conversion lets the FindIndex calls below treat
            // the list as ordered by price.
            cfCards.Sort((CardInfo c1, CardInfo c2) => {
                return (c1.price).CompareTo(c2.price);
            });
            ConvertCardPrices(cfCards);

#region Dynamic mode
            // With five or fewer candidates, every card is offered and none is marked locked.
            if (cfCards.Count <= 5)
            {
                result.AddRange(cfCards);
            }
            else
            {
                int coins = PlayerHandler.CurrentPlayer.progress.CoinCount;
                // The ceiling is the player's coins plus a converted 120. For example, 300 coins
                // and multiplier 1 give 420.
                int maxPrice = coins + ConvertCardPrice(120);
                // This is the first card the player cannot afford, or -1 when every card is
                // affordable.
                int indexFirstExpensive = cfCards.FindIndex((CardInfo c) => c.price > coins );
                int indexMaxPrice = cfCards.FindIndex((CardInfo c) => c.price >= maxPrice );

                // If no card reaches the ceiling, the expensive range runs to the last card.
                if (indexMaxPrice < 0)
                    indexMaxPrice = cfCards.Count - 1;

                if (Game.IsDebugBuild)
                    Debug.Log("coins: " + coins + ", max price: " + maxPrice + ", items: " + cfCards.Count + ", expensive items: " + indexFirstExpensive + " - " + indexMaxPrice);

                int firstIndex = 0;
                int lastIndex = 0;

                if (indexFirstExpensive >= 0)
                {
                    // The clamp keeps at least one card in the cheap pool even when the cheapest
                    // card is already too expensive, that is when indexFirstExpensive is 0.
                    lastIndex = Mathf.Clamp(indexFirstExpensive, 1, cfCards.Count);
                    firstIndex = 0;
                }
                else
                {
                    lastIndex = cfCards.Count;
                    firstIndex = 0;
                }

                List<CardInfo> cheapItems = new List<CardInfo>();
                for (int i = firstIndex; i < lastIndex; i++)
                {
                    cheapItems.Add(cfCards[i]);
                }
                if (Game.IsDebugBuild)
                    Debug.Log(" cheap index: " + firstIndex + " - " + lastIndex + " -> " + cheapItems.Count);

                // One cheap round is drawn per progress step. When nothing is too expensive the
                // rounds are doubled, since no expensive rounds will follow.
                int cheapCount = shopProgress;

                if (indexFirstExpensive < 0)
                    cheapCount += shopProgress;

                for (int i = 0; i < cheapCount; i++)
                {
                    // The first round takes 3 cards and later rounds take 2, always capped by what
                    // is left. For example, progress 2 draws up to 3 + 2 = 5 cards. The loop stops
                    // on the round after the pool runs out.
                    int count = Mathf.Min(((i == 0) ? 3 : 2), cheapItems.Count);
                    for (int j = 0; j < count; j++)
                    {
                        int randomIndex = random.Range(0, cheapItems.Count);
                        result.Add(cheapItems[randomIndex]);
                        // Removing each drawn card means the same pool entry cannot be picked
                        // twice.
                        cheapItems.RemoveAt(randomIndex);
                    }

                    if (count <= 0)
                        break;

                    if (Game.IsDebugBuild)
                        Debug.Log(" - added " + count + " cheap items!");
                }

                // The expensive pool runs from the first unaffordable card through indexMaxPrice
                // inclusive. For example, with 300 coins and a ceiling of 420, cards priced 350,
                // 400 and 450 all qualify.
                if (indexFirstExpensive >= 0 && indexMaxPrice >= indexFirstExpensive)
                {
                    List<CardInfo> expensiveItems = new List<CardInfo>();
                    for (int i = indexFirstExpensive; i <= indexMaxPrice; i++)
                    {
                        expensiveItems.Add(cfCards[i]);
                    }

                    for (int i = 0; i < shopProgress; i++)
                    {
                        int count = Mathf.Min(((i == 0) ? 3 : 2), expensiveItems.Count);
                        for (int j = 0; j < count; j++)
                        {
                            int randomIndex = random.Range(0, expensiveItems.Count);
                            // Cards are compared by prefabID, so an entry already taken from the
                            // cheap pool is not added twice.
                            AddCardUnlessExists(result, expensiveItems[randomIndex]);
                            expensiveItems.RemoveAt(randomIndex);
                        }

                        if (count <= 0)
                            break;

                        print(" - added " + count + " expensive items!");
                    }
                }

                // Every candidate not yet picked is added as locked. A prefabID that is already in
                // the result is skipped.
                if (GameSettings.shopSettings.showLockedItems)
                {
                    for (int i = 0; i < cfCards.Count; i++)
                    {
                        var card = cfCards[i];
                        card.locked = true;
                        AddCardUnlessExists(result, card);
                    }
                }
            }
            // CARD_COMPARER puts unlocked cards first, then orders by category, sorting category
            // and price.
            result.Sort(ShopInventory.CARD_COMPARER);
#endregion
        }
        else if (GameSettings.shopSettings.progressType == ShopSettings.ProgressType.Custom)
        {
            cfCards.Sort((CardInfo c1, CardInfo c2) => {
                return (c1.price).CompareTo(c2.price);
            });
            ConvertCardPrices(cfCards);
            
            // Level completion is divided by dynamicLimit. For example, progress 0.25 with a limit
            // of 0.5 gives 0.5.
            float progress = PlayerHandler.CurrentPlayer.playedLevels.GetPassedPercentage(GameLevels.Instance);
            float dynamicPercentage = progress / GameSettings.shopSettings.dynamicLimit;
            int count = cfCards.Count;

            if (Game.IsDebugBuild)
            {
                Debug.Log(string.Format("{0} cards, progress {1}, dynamic percentage {2}", count, progress, dynamicPercentage));
            }

            //Loop through categories
            var categories = System.Enum.GetValues(typeof(CardCategory)) as CardCategory[];
            List<CardInfo> categoryItems = new List<CardInfo>();
            foreach (var category in categories)
            {
                categoryItems.Clear();
                for (int i = 0; i < count; i++)
                {
                    CardInfo card = cfCards[i];
                    if (card.cardCategory == category)
                        categoryItems.Add(card);
                }

                int itemCount = categoryItems.Count;
                if(itemCount > 0)
                {
                    for (int i = 0; i < itemCount; i++)
                    {
                        CardInfo card = categoryItems[i];

                        // The cheapest card in each category keeps whatever lock state it already
                        // has. Card i is locked when i/(n−1) exceeds the percentage. For example,
                        // with n = 5 and 0.5, cards 0 to 2 stay unlocked and cards 3 and 4 are
                        // locked.
                        if (i > 0)
                        {
                            float lockPercentage = (float)i / (float)(itemCount - 1);
                            card.locked = lockPercentage > dynamicPercentage;
                        }

                        // The lock share rises with i, so once one card is locked the rest of the
                        // category would be too. Hiding locked items can therefore stop the
                        // category here.
                        if (!GameSettings.shopSettings.showLockedItems && card.locked) {
                            break;
                        }

                        AddCardUnlessExists(result, card);
                    }
                }
            }

            result.Sort(ShopInventory.CARD_COMPARER);
        }

        // A progressType other than Dynamic or Custom leaves the result empty.
        return result;
    }

    private void AddCardUnlessExists(List<CardInfo> cards, CardInfo card)
    {
        for (int i = 0; i < cards.Count; i++)
        {
            // Checks by prefabID with a linear scan, so only the first card with a given ID is
            // kept.
            if (cards[i].prefabID == card.prefabID)
                return;
        }
        cards.Add(card);
    }

    public static int ConvertCardPrice(int originalPrice)
    {
        // Rounds half away from zero, with a floor of 1. For example, 120 × 1.5 gives 180, and 5 ×
        // 0.1 = 0.5 rounds to 1.
        return System.Math.Max(1, (int)System.Math.Round((double)(originalPrice * GameSettings.shopSettings.shopPriceMultiplier), System.MidpointRounding.AwayFromZero));
    }

    public static void ConvertCardPrices(List<CardInfo> cards)
    {
        for (int i = 0; i < cards.Count; i++)
        {
            var c = cards[i];
            c.price = ConvertCardPrice(c.price);
            // The converted value is written back into the list at the same index.
            cards[i] = c;
        }
    }

    private System.Collections.IEnumerator GenerateInventoryCardObjects(List<CardInfo> sellableCards)
    {
        // Waits one frame before touching any objects.
        yield return null;

        if (currentCards == null)
            currentCards = new List<ShopCard>();

        var progress = PlayerHandler.CurrentPlayer.progress;
        // When no inventory is saved this is null, and the ownership check below is skipped.
        var playerInventory = progress.GetSetting(ProgressID.playerInventory, (PlayerInventory)null);
        List<int> playerInventoryCardIds = null;

        if (playerInventory != null)
        {
            var playerInventoryCards = playerInventory.GetCardList();
            playerInventoryCardIds = new List<int>(playerInventoryCards.Count);
            for (int c = 0; c < playerInventoryCards.Count; c++)
            {
                var card = playerInventoryCards[c];

                // Only permanent cards are recorded, so cards that are not permanent stay on sale
                // even if owned.
                if (card.IsPermanent())
                    playerInventoryCardIds.Add(playerInventoryCards[c].prefabID);
            }
        }

        currentCards.Clear();

        int coins = PlayerHandler.CurrentPlayer.progress.CoinCount;

        var childCount = transform.childCount;

        // Destroy takes effect at the end of the frame, so the child count is read once
        // beforehand.
        for (int i = 0; i < childCount; i++)
            Destroy(transform.GetChild(i).gameObject);

        for (int i = 0; i < sellableCards.Count; i++)
        {
            var sellableCard = sellableCards[i];
            // Owned cards are removed from sellableCards itself so its indices line up with
            // currentCards in the next loop. The i-- revisits the entry that shifted into this
            // slot.
            if (sellableCard.IsPermanent() && playerInventoryCardIds != null && playerInventoryCardIds.Contains(sellableCard.prefabID))
            {
                sellableCards.RemoveAt(i);
                i--;
            }
            else
            {
                ShopCard cardObject = Instantiate<ShopCard>(m_cardPrefab);
                currentCards.Add(cardObject);
            }
        }

		for (int i = 0; i < currentCards.Count; i++)
        {
            var shopCardObject = currentCards[i];
            var sellableCard = sellableCards[i];

            // Passing false keeps the card's local layout values instead of preserving its world
            // position.
            shopCardObject.transform.SetParent(transform, false);
            shopCardObject.transform.localScale = Vector3.one;

            Card card = null;
            // Colour-unlock cards get an instance built by ColorsMap. All other cards come from
            // CardsMap.
            if ((sellableCards[i].features & CardFeature.AvatarColorUnlock) == CardFeature.AvatarColorUnlock)
            {
                card = ColorsMap.Instance.CreateCardInstance(sellableCard);
            }
            else
            {
                card = CardsMap.Instance.GetCard(sellableCard);
            }

            shopCardObject.Card = card;
            shopCardObject.name = sellableCard.name;
            shopCardObject.Price = sellableCard.price;
            shopCardObject.Colorable = (sellableCard.features & CardFeature.Colorable) != 0;
            shopCardObject.SoldOut = false;
            // TooExpensive is set before Locked, so a locked card's grey tag overrides the
            // expensive colour.
            shopCardObject.TooExpensive = (coins < shopCardObject.Price);
            shopCardObject.Locked = sellableCard.locked;

            var robot = shopCardObject.gameObject.AddOrGetComponent<TestRobotClickable>();
            // Every card gets an equal share of click probability, taken from the full count since
            // all cards already exist.
            robot.ClickProbability = 1.0f / (float)currentCards.Count;

            #region Click Listener
            AddClickListener(shopCardObject);
            #endregion

            // At the thirteenth card, listeners get the full list early and the coroutine yields a
            // frame. The remaining cards are filled in on the following frame.
            if (i == 12)
            {
                if(ShopCardsChangedListeners != null)
                    ShopCardsChangedListeners(currentCards);

                yield return null;
            }
        }

        if (ShopCardsChangedListeners != null)
            ShopCardsChangedListeners(currentCards);

        // Gives the UI a frame to lay out the new cards before Init reads the content and panel
        // widths.
        yield return null;

        avatarSync.Init();
    }

    private void AddClickListener(ShopCard card)
    {
        // Clearing first stops a second call from stacking a duplicate handler. Only listeners
        // added from code are removed.
        card.button.onClick.RemoveAllListeners();
        card.button.onClick.AddListener(() =>
        {
            if (ShopCardClickedListeners != null)
                ShopCardClickedListeners(card);
        });
    }

	public void ColorizePriceTags()
	{
		// Before the first generation there are no cards, so a coin change does nothing.
		if (currentCards == null)
			return;
		int coins = PlayerHandler.CurrentPlayer.progress.CoinCount;
		for (int i = 0; i < currentCards.Count; i++)
		{
			var card = currentCards[i];
            card.TooExpensive = (coins < card.Price);
		}
	}

    /// <summary>
    /// Switches the grid's size fitter and layout group, and each card's price-tag fitter, first. A
    /// frame later it switches each card's price-tag layout group and layout elements.
    /// </summary>
    private System.Collections.IEnumerator SetLayoutsEnabled(bool value)
    {
        var gridSizeFitter = GetComponent<UnityEngine.UI.ContentSizeFitter>();
        gridSizeFitter.enabled = value;
        var grid = GetComponent<UnityEngine.UI.GridLayoutGroup>();
        grid.enabled = value;

        for (int i = 0; i < currentCards.Count; i++)
        {
            var currentCard = currentCards[i];
            currentCard.SetContentSizeFitterEnabled(value);
        }

        yield return null;

        for (int i = 0; i < currentCards.Count; i++)
        {
            var currentCard = currentCards[i];
            currentCard.SetLayoutsEnabled(value);
        }
    }
}
