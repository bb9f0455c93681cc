/*
 * Shows the selection control of the inventory's selected card only while the changed card is
 * usable and in the INVENTORY category, reacting to every change from Awake onward.
 */
using UnityEngine;
using QuateVia.avatar.items;


public class CardUseHandler : MonoBehaviour
{
    public InventoryHandler inventory;

    void Awake()
    {
        inventory.CardChangedListeners += HandleCardChanged;
    }

    void HandleCardChanged(Card card)
    {
        // A null card or an unusable card keeps this false, which hides the selector.
        bool showSelect = false;

        if(card != null && card.CanUse())
            showSelect = card.Category == CardCategory.INVENTORY;           

       
        inventory.selectedCard.EnableSelecting = showSelect;
    }
}
