using UnityEngine;

namespace QuateVia.avatar.items
{
	/**
	 * Item prefab that the avatar can wear in a slot.
	 */
	public class WearableItem : MonoBehaviour
	{
		// ID of the item prefab, saved in the avatar settings
		public int prefabID;

		// Slot where the item is worn
		public AvatarSlot slot;

		// Other slots that the item covers (e.g. a dress covers pants)
		public AvatarSlot hideSlots;

		/// <summary>
		/// Slots taken by wearing this item, as one flag set: its own slot plus every hidden slot.
		/// </summary>
		public AvatarSlot UsedSlots
		{
			get { return slot | hideSlots; }
		}
	}
}
