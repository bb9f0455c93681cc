/*
 * Abstract base for inventory components. Subclasses expose the active tab and raise
 * card-activated and card-changed events through the protected helpers, which skip the call when
 * nothing has subscribed.
 */
using UnityEngine;

public abstract class BaseInventory : MonoBehaviour
{
    public enum InventoryTab
    {
        None = -1,
        Cards = 0,
        Wearables = 1
    }

    public abstract InventoryTab CurrentTab { get; set; }
    public delegate void CardHandler(Card card);
    public event CardHandler CardActivatedListeners;
    public event CardHandler CardChangedListeners;

    protected void OnCardActivated(Card card)
    {
        if (CardActivatedListeners != null)
        {
            CardActivatedListeners(card);
        }
    }

    protected void OnCardChanged(Card card)
    {
        if (CardChangedListeners != null)
        {
            CardChangedListeners(card);
        }
    }
}
