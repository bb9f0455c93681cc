/*
 * Protobuf record of a sticker book: a list of pages, each with a background name and stickers
 * placed at positions, plus a list of available sticker IDs.
 */
using System.Collections.Generic;
using ProtoBuf;
using QuateVia.Protobuf.GameObject;

namespace QuateVia.Protobuf.Player
{
    [ProtoContract]
    public class ProtoStickerBook
    {
        [ProtoMember(1)] public List<ProtoStickerBookPage> pages;
        [ProtoMember(2)] public List<int> availableStickers;

        [ProtoContract]
        public class ProtoStickerBookPage
        {
            [ProtoMember(1)] public string pageBackground;
            [ProtoMember(2)] public List<ProtoSticker> stickers;
        }

        [ProtoContract]
        public class ProtoSticker
        {
            /// <summary>
            /// Required, so a sticker ID of 0 is still written and not dropped as a default.
            /// </summary>
            [ProtoMember(1, IsRequired = true)] public int stickerID;
            [ProtoMember(2)] public ProtoVector3 position;
        }
    }
}
