/*
 * Drives the inventory screen. It loads the current player's saved cards for the active tab into
 * InventoryContents, keeps the large selected card in sync, and reacts to grid clicks and to the
 * use button. Changing CurrentTab switches the info panels and reloads the grid. Clicking an item
 * selects it and, on the Wearables tab, uses it to equip or unequip, then clears the markers of
 * other items that share its slots. Using an inventory card runs the card animation in a coroutine
 * and reloads afterwards.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using QuateVia.player;
using UnityEngine.UI;

using QuateVia.avatar;

namespace QuateVia.avatar.items
{
    public class InventoryHandler : BaseInventory
    {
        [SerializeField]
        InventoryContents inventoryContents;
        [SerializeField]
        Scrollbar inventoryContentsScrollbar;
        public InventoryInfoPanelSwitcher infoPanelSwitcher;
        public InventoryCard selectedCard;
        public PlayerAvatar panelAvatar;
        public AvatarButtonManager buttonManager;
        public CoinCounterNew coinCounter;

        public bool AnimatingCard
        {
            get; private set;
        }
        private bool coinCounterIndicatorWasEnabled;
        private bool coinCounterCanAnimateWasEnabled;

        /// <summary>
        /// Starts at None, so the first assignment of a real tab counts as a change and triggers a
        /// load.
        /// </summary>
        private InventoryTab currentTab = InventoryTab.None;

        public override InventoryTab CurrentTab
        {
            get
            {
                return currentTab;
            }

            set
            {
                // The grid is rebuilt only when the tab actually changes, while the button manager
                // is told about every assignment.
                if(value != currentTab)
                {
                    currentTab = value;
                    if (infoPanelSwitcher)
                    {
                        infoPanelSwitcher.SwitchTab(value);
                    }
                    LoadInventory();
                }

                if (buttonManager)
                {
                    buttonManager.SwitchTab(value);
                }
            }
        }

        public InventoryContents Contents
        {
            get
            {
                return inventoryContents;
            }

            set
            {
                // The old contents are unsubscribed before the new ones subscribe; in Awake the
                // same object is passed, so -= then += leaves exactly one subscription.
                if (inventoryContents != null)
                {
                    inventoryContents.InventoryItemClickedListeners -= HandleItemClicked;
                }

                if (value != null)
                {
                    value.InventoryItemClickedListeners += HandleItemClicked;
                }

                inventoryContents = value;
            }
        }

        public InventoryItem SelectedItem
        {
            get
            {
                // The getter returns null when no large card is assigned, but the setter needs
                // selectedCard to be set.
                return selectedCard != null ? selectedCard.SelectedItem : null;
            }

            set
            {
                selectedCard.SelectedItem = value;
            }
        }

        void Awake()
        {
            AnimatingCard = false;

            selectedCard.UseButton.GetComponent<Button>().onClick.AddListener(HandleCardUseButtonClicked);

            Contents = inventoryContents;
        }

        void OnDestroy() { Contents = null; }

        void OnEnable()
        {
            if (coinCounter != null)
            {
                // The coin counter's previous flags are saved so OnDisable can restore them after
                // they are forced on while the inventory is open.
                coinCounterIndicatorWasEnabled = coinCounter.showChangeIndicator;
                coinCounterCanAnimateWasEnabled = coinCounter.CanAnimate;
                coinCounter.showChangeIndicator = true;
                coinCounter.CanAnimate = true;

            }
            // Before any tab is set there is nothing to load, and the CurrentTab setter performs
            // the first load instead; with the tab at None both panel groups are hidden.
            if (currentTab != InventoryTab.None)
            {
                LoadInventory();
            }
            infoPanelSwitcher.ShowHideObjects(currentTab == InventoryTab.Cards, currentTab == InventoryTab.Wearables);
        }
        void OnDisable()
        {
            infoPanelSwitcher.ShowHideObjects(false, false);

            if (coinCounter != null)
            {
                coinCounter.showChangeIndicator = coinCounterIndicatorWasEnabled;
                coinCounter.CanAnimate = coinCounterCanAnimateWasEnabled;

            }
        }

        void LoadInventory()
        {
            PlayerInventory playerInventory = PlayerHandler.CurrentPlayer.progress.GetSetting<PlayerInventory>(ProgressID.playerInventory, new PlayerInventory());
            //We need two lists, one which holds only the current inventory content and one that holds all cards which are to be shown in the card inventory.
            var all = new List<CardInfo>();
            var cards = playerInventory.GetCardList();

            // The Cards tab and None both keep only non-wearable cards, Wearables keeps only
            // wearables, and permanently hidden cards are then removed from either list.
            switch (CurrentTab)
            {
                case InventoryTab.Cards:
                default:
                    for (int i = 0; i < cards.Count; i++)
                    {
                        var card = cards[i];
                        if (card.cardCategory != CardCategory.WEARABLE)
                        {
                            all.Add(card);
                        }
                    }
                    break;
                case InventoryTab.Wearables:
                    for (int i = 0; i < cards.Count; i++)
                    {
                        var card = cards[i];
                        if (card.cardCategory == CardCategory.WEARABLE)
                        {
                            all.Add(card);
                        }
                    }
                    break;
            }

            all.RemoveAll(x => x.cardPermanentType == CardPermanentType.PERMANENT_HIDDEN);

            // Populate merges duplicate prefab IDs into one item with a count, so currentItems can
            // be shorter than all, but it is non-empty whenever all is.
            Contents.InventoryCards = all;
            if (all.Count > 0)
            {
                // The first grid item is selected so the large card shows something after each
                // load.
                SelectedItem = Contents.currentItems[0];
            }
            else
            {
                SelectedItem = null;
            }

            SelectionChanged();
            inventoryContentsScrollbar.value = 0;
            inventoryContentsScrollbar.size = 1;
        }

        /// <summary>
        /// Use current selected card
        /// </summary>
        private IEnumerator UseCurrentCard()
        {
            // AnimatingCard and the hidden use button keep the card from being used again while
            // the animation runs.
            AnimatingCard = true;
            selectedCard.EnableSelecting = false;
            yield return StartCoroutine(selectedCard.PlayCardEffect());
            selectedCard.EnableSelecting = true;

            // Reloading rebuilds the grid from saved progress after the card is used and selects
            // the first item again.
            LoadInventory();

            AnimatingCard = false;
        }

        public void HandleCardUseButtonClicked()
        {
            QuateVia.sound.SoundEngine.Instance.PlayClickEffect();
            // Listeners hear every press, but only INVENTORY-category cards run the use animation
            // here.
            OnCardActivated(selectedCard.SelectedItem.Card);
            if (selectedCard.SelectedItem.Card.Category == CardCategory.INVENTORY)
            {
                StartCoroutine(UseCurrentCard());
            }
        }

        void HandleItemClicked(InventoryItem item)
        {
            // Clicking the item that is already selected skips reselection, but on the Wearables
            // tab it still uses the card again.
            if (SelectedItem != item)
            {
                SelectedItem = item;
                SelectionChanged();
            }

            if (CurrentTab == InventoryTab.Wearables)
            {
                // If Use returns false, an error is logged and the equipped marker is left
                // unchanged.
                if (!selectedCard.SelectedItem.Card.Use())
                {
                    Debug.LogError("Failed to use wearable card: " + selectedCard.SelectedItem.Card);
                    return;
                }
                var wcard = selectedCard.SelectedItem.Card.CardBehaviour as WearableItemCard;
                // Use can either equip or unequip, and WasEquippedOnUse tells which, so the marker
                // follows it.
                selectedCard.SelectedItem.CardEquipped = wcard.WasEquippedOnUse;
                if (wcard.WasEquippedOnUse)
                {
                    // Only equipping can displace other items, so other markers are cleaned only
                    // in that case.
                    CleanEquippedMarkers(wcard);
                }
            }

        }
        void CleanEquippedMarkers(WearableItemCard wcard)
        {
            foreach (WearableItem wItem in wcard.itemDefinitions)
            {
                for (int i = 0; i < Contents.currentItems.Count; ++i)
                {
                    InventoryItem iItem = Contents.currentItems[i];
                    // Skips non-wearables, unequipped items and the newly selected item. Any other
                    // equipped wearable that uses a slot of one of the new card's item definitions
                    // loses its marker.
                    if ((iItem.Card.Category & CardCategory.WEARABLE) != CardCategory.WEARABLE || !iItem.CardEquipped || iItem == SelectedItem)
                    {
                        continue;
                    }
                    var retainedWearable = iItem.Card.CardBehaviour as QuateVia.avatar.items.WearableItemCard;
                    if (retainedWearable && retainedWearable.UsesSlots(wItem.UsedSlots))
                    {
                        iItem.CardEquipped = false;
                    }
                }
            }
        }

        void SelectionChanged()
        {
            // Each selection change hides the use button and reports the new card to listeners, or
            // null when nothing is selected.
            selectedCard.EnableSelecting = false;
            OnCardChanged(selectedCard.SelectedItem != null ? selectedCard.SelectedItem.Card : null);
        }
    }
}
