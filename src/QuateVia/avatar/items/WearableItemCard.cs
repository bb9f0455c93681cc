/*
 * A permanent card that holds a set of wearable items and toggles them on the active player
 * avatar. If any item in the set is not worn, Use puts all of them on. If every item is already
 * worn, Use takes them off and restores the default items. WasEquippedOnUse records which way the
 * last use went. CanUse rejects sets in which two items claim overlapping slot bits.
 */
using UnityEngine;
using System.Collections.Generic;

namespace QuateVia.avatar.items {
    public class WearableItemCard : BaseCardBehaviour {
        public List<WearableItem> itemDefinitions;

        /// <summary>
        /// True after a use that put items on, false after one that took them off. It is set only
        /// when Use succeeds.
        /// </summary>
        public bool WasEquippedOnUse { get; set; }

        public WearableItemCard() {

        }

        public override bool CanUse() {
            return SanityCheckItems();
        }

        /// <summary>
        /// Uses the card, meaning that the items will be put on
        /// or, if they are all already on, they will be taken off.
        /// </summary>
        /// <returns>true if the card actually equipped / unequipped something</returns>
        public override bool Use() {
            if (!CanUse()) {
                return false;
            }

            // Without an active avatar the card reports failure and WasEquippedOnUse keeps its old
            // value.
            GameObject avatarObj = PlayerAvatar.FindActivePlayerAvatar();

            if (avatarObj == null) {
                return false;
            }

            PlayerAvatar avatar = avatarObj.GetComponent<PlayerAvatar>();
            bool wasEquippedOnUse = false;

            // One unworn item is enough to choose equipping. With an empty list the card unequips
            // nothing, but still wears the defaults and returns true.
            foreach (WearableItem item in itemDefinitions) {
                if (!avatar.playerAvatarSettings.IsEquipped(item.prefabID)) {
                    wasEquippedOnUse = true;
                    break;
                }
            }

            if (wasEquippedOnUse) {
                foreach (WearableItem item in itemDefinitions) {
                    avatar.WearItem(item.gameObject, true, true);
                }
            }
            else {
                // Each item's slot is cleared; WearDefaultItems then refills slots with defaults.
                foreach (WearableItem item in itemDefinitions) {
                    avatar.UnWearItem(item.slot, true);
                }

                avatar.WearDefaultItems(true);
            }

            WasEquippedOnUse = wasEquippedOnUse;

            return true;
        }

        public override CardCategory GetCategory() {
            return CardCategory.WEARABLE;
        }

        public override CardPermanentType GetPermanentType() {
            return CardPermanentType.PERMANENT;
        }

        /// <summary>
        /// Null entries are ignored, and an empty or all-null list counts as equipped.
        /// </summary>
        public bool HasItemsEquipped(PlayerAvatarSettings avatarSettings) {
            for (int i = 0; i < itemDefinitions.Count; i++) {
                WearableItem item = itemDefinitions[i];
                if (item) {
                    if (!avatarSettings.IsEquipped(item.prefabID)) {
                        return false;
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// True if any item's UsedSlots shares at least one bit with the slots mask.
        /// </summary>
        public bool UsesSlots(AvatarSlot slots) {
            for (int i = 0; i < itemDefinitions.Count; i++) {
                WearableItem item = itemDefinitions[i];
                if (item && (item.UsedSlots & slots) != 0) {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Adds up slot bits as a mask. For example, slots 1 and 2 give a mask of 3, and a later
        /// item with slot 2 overlaps it, so the check logs an error and returns false.
        /// </summary>
        private bool SanityCheckItems() {
            int usedSlots = 0;

            foreach (WearableItem item in itemDefinitions) {
                int itemSlots = (int)item.slot;

                if ((usedSlots & itemSlots) == 0) {
                    usedSlots |= itemSlots;
                }
                else {
                    Debug.LogError("WearableItem set has several items that use slot: " + item.slot);
                    return false;
                }
            }

            return true;
        }
    }
}
