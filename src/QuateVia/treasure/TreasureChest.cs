using System.Collections;
using System.Collections.Generic;
using QuateVia.game;
using QuateVia.player;
using UnityEngine;

namespace QuateVia.treasure
{
	/// <summary>
	/// A chest of cards. GiveCards (sent up by the chest's ChestClicked, or called by the map) opens it once:
	/// the player gets the predetermined cards and random available cards up to totalCards, the open listeners
	/// are told, and after showTime seconds the chest closes (ClosedListeners).
	/// </summary>
	public class TreasureChest : MonoBehaviour
	{
		public delegate void TreasureChestDelegate (TreasureChest chest);

		public event TreasureChestDelegate ClosedListeners;

		public event DefaultDelegate openListener;

		public TreasureContents contents;
		public GameObject closedChest;
		public GameObject openedChest;
		public float showTime = 2f;

		private bool opened;
		private bool canBeOpened = true;

		/// <summary>
		/// Restores a saved state; the chest stays clickable only while it is neither opened nor
		/// blocked.
		/// </summary>
		public void SetAlreadyOpened (bool opened, bool canBeOpened)
		{
			this.opened = opened;
			this.canBeOpened = canBeOpened;
			ShowOpened (opened);
			// Passing true also reaches inactive children, so a hidden click target gets the same
			// state.
			foreach (ChestClicked chestClicked in GetComponentsInChildren<ChestClicked> (true)) {
				chestClicked.gameObject.SetClickable (!opened && canBeOpened);
			}
		}

		public void ClearOpenListeners ()
		{
			openListener = null;
		}

		public void GiveCards ()
		{
			// Opens at most once; later calls, and calls on a chest that cannot be opened, do
			// nothing.
			if (opened || !canBeOpened) {
				return;
			}
			// Set before any cards are handed out, so a second call returns at once.
			opened = true;
			ShowOpened (true);

			PlayerProgress progress = PlayerHandler.CurrentPlayer.progress;
			PlayerInventory inventory = progress.GetSetting (ProgressID.playerInventory, new PlayerInventory ());
			int given = 0;
			if (contents != null && contents.predeterminedCards != null) {
				foreach (Card card in contents.predeterminedCards) {
					if (card != null) {
						inventory.AddCard (card);
						given++;
					}
				}
			}
			// Random cards only fill the gap: with 2 predetermined cards and totalCards 5, three
			// are drawn.
			if (contents != null && given < contents.totalCards) {
				List<CardInfo> available = null;
				CardsMap.Instance.GetFilteredCardInfoList (ref available);
				// Permanent cards the player already owns are left out so they are not given
				// twice.
				available.RemoveAll (info => info.IsPermanent () && inventory.GetCardList ().Exists (owned => owned.prefabID == info.prefabID));
				// Each drawn card is removed, so none is drawn twice; if the list runs out, the
				// player gets fewer than totalCards.
				for (; given < contents.totalCards && available.Count > 0; given++) {
					int index = Random.Range (0, available.Count);
					CardInfo info = available [index];
					// the card itself, as the shop gives it: a card used on acquire (a colour) is used now
					inventory.AddCard ((info.features & CardFeature.AvatarColorUnlock) != 0
						? ColorsMap.Instance.CreateCardInstance (info) : CardsMap.Instance.GetCard (info));
					available.RemoveAt (index);
				}
			}
			// Written back so that a freshly created inventory is stored as well.
			progress.SetSetting (ProgressID.playerInventory, inventory);

			if (openListener != null) {
				openListener ();
			}
			// openListener has already fired; ClosedListeners fire only after showTime seconds.
			StartCoroutine (CloseAfterShowing ());
		}

		private IEnumerator CloseAfterShowing ()
		{
			yield return new WaitForSeconds (showTime);
			if (ClosedListeners != null) {
				ClosedListeners (this);
			}
		}

		private void ShowOpened (bool open)
		{
			if (closedChest != null) {
				closedChest.SetActive (!open);
			}
			if (openedChest != null) {
				openedChest.SetActive (open);
			}
		}
	}
}
