/*
 * A sticker card that is used as soon as it is acquired. Using it adds the sticker's ID to the
 * current player's pending stickers in the stored sticker book. It then writes the book back to
 * progress.
 */
using UnityEngine;
using QuateVia.game;
using QuateVia.player;

public class StickerCard : InventoryCardBehaviour {
    public StickerInfo stickerInfo;

    /// <summary>
    /// Overrides the inventory category inherited from InventoryCardBehaviour.
    /// </summary>
    public override CardCategory GetCategory() {
        return CardCategory.USE_ON_ACQUIRE;
    }

    public override bool CanUse() {
        return true;
    }

    public override bool Use() {
        StickerBook stickerBook = PlayerHandler.CurrentPlayer.progress.GetSetting<StickerBook>(ProgressID.stickerBook);

        // With no sticker book in progress yet, a new one is created and saved, so the first
        // sticker also creates the book.
        if (stickerBook == null) {
            stickerBook = new StickerBook();
        }

        stickerBook.PendingStickers.Add(stickerInfo.stickerID);
        PlayerHandler.CurrentPlayer.progress.SetSetting(ProgressID.stickerBook, stickerBook, DataChangeImportance.Normal);
        return true;
    }
}
