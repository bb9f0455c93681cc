using QuateVia.player;
using UnityEngine;

/**
 * A card (prefab component). Its BaseCardBehaviour does the card's effect,
 * the card raises the use events and consumes itself from the player's
 * inventory when a non-permanent card is used.
 */
public class Card : MonoBehaviour
{
    public delegate void CardEventHandler(Card card);

    public event CardEventHandler CardUsingStartedListeners;
    public event CardEventHandler CardUsingEndedListeners;
    public event CardEventHandler CardUsedListeners;

    public int prefabID;
    public int price;
    public CardFeature features;
    public Sprite picture;

    // Localization keys of the title and the description
    public string title;
    public string description;

    private BaseCardBehaviour cardBehaviour;

    public BaseCardBehaviour CardBehaviour
    {
        get
        {
            // Looked up once and cached. The card's effect lives on a BaseCardBehaviour of the
            // same object.
            if (cardBehaviour == null)
            {
                cardBehaviour = GetComponent<BaseCardBehaviour>();
            }
            return cardBehaviour;
        }
    }

    public CardCategory Category
    {
        get { return CardBehaviour.GetCategory(); }
    }

    public bool IsPermanent
    {
        get { return CardBehaviour.GetPermanentType() != CardPermanentType.NOT_PERMANENT; }
    }

    public string TranslatedTitle
    {
        get { return Language.Get(title); }
    }

    public string TranslatedDescription
    {
        get { return Language.Get(description); }
    }

    public bool CanUse()
    {
        return CardBehaviour.CanUse();
    }

    /**
     * Uses the card. A used non-permanent card is removed from the current
     * player's inventory.
     */
    public bool Use()
    {
        // When the behaviour refuses, nothing is taken from the inventory and no event is raised.
        if (!CardBehaviour.Use())
        {
            return false;
        }

        if (!IsPermanent)
        {
            PlayerProgress progress = PlayerHandler.CurrentPlayer.progress;
            // A player with no stored inventory gets null here and loses no card. The setting is
            // written back only when a card was actually removed.
            PlayerInventory inventory = progress.GetSetting(ProgressID.playerInventory, (PlayerInventory)null);
            if (inventory != null && inventory.RemoveCard(this))
            {
                progress.SetSetting(ProgressID.playerInventory, inventory);
            }
        }

        // Raised after the card is consumed, so listeners already see the inventory without it.
        if (CardUsingStartedListeners != null)
        {
            CardUsingStartedListeners(this);
        }
        return true;
    }

    /**
     * The card's effect was applied again (e.g. on a new trial).
     */
    public void NotifyUse()
    {
        // Only this method raises CardUsedListeners; Use raises the started event instead.
        if (CardUsedListeners != null)
        {
            CardUsedListeners(this);
        }
    }

    /**
     * The card's effect has ended.
     */
    public void NotifyUsingEnded()
    {
        if (CardUsingEndedListeners != null)
        {
            CardUsingEndedListeners(this);
        }
    }
}
