/*
 * Wraps a ProtoStickerBook that holds sticker pages and a list of pending stickers stored as
 * integers. It serializes the book with the protobuf helper and stores it in the current player's
 * progress under the sticker book ID.
 */
using System.Collections.Generic;
using QuateVia.ValtaNix.serialization;
using QuateVia.Protobuf.Player;
using QuateVia.player;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

public class StickerBook : IGraphoSerializable
{
    private ProtoStickerBook stickerBook;
    public StickerBook()
    {
        stickerBook = new ProtoStickerBook();
        stickerBook.pages = new List<ProtoStickerBook.ProtoStickerBookPage>();
        stickerBook.availableStickers = new List<int>();
    }

    public List<ProtoStickerBook.ProtoStickerBookPage> pages
    {
        get { return stickerBook.pages; }
    }

    public List<int> PendingStickers
    {
        get
        {
            // Recreates the list if it is null, so callers can add to it directly.
            if (stickerBook.availableStickers == null)
            {
                stickerBook.availableStickers = new List<int>();
            }
            return stickerBook.availableStickers;
        }
    }

    public byte[] Serialize()
    {
        return ProtoSerializer.SerializeProtoObject(stickerBook);
    }

    public void Deserialize(byte[] bytes)
    {
        stickerBook = ProtoSerializer.DeserializeProtoObject<ProtoStickerBook>(bytes);

        // Any list left null after parsing is replaced with an empty one, so pages and
        // PendingStickers never return null.
        if (stickerBook.pages == null)
        {
            stickerBook.pages = new List<ProtoStickerBook.ProtoStickerBookPage>();
        }
        if (stickerBook.availableStickers == null)
        {
            stickerBook.availableStickers = new List<int>();
        }
    }

    public void Save()
    {
        // Requires PlayerHandler.CurrentPlayer to be set; the book is stored as the stickerBook
        // progress setting with Normal importance.
        PlayerHandler.CurrentPlayer.progress.SetSetting(ProgressID.stickerBook, this, DataChangeImportance.Normal);
    }

    public GraphoSerializableID GetSerializableID()
    {
        return GraphoSerializableID.StickerBook;
    }
}
