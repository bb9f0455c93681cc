/*
 * Protobuf record of a player's avatar look: gender, prefab IDs for hair, clothes and pants
 * colours, skin colour packed as one ARGB int, and equipped items.
 */
using System.Collections.Generic;
using System.ComponentModel;
using ProtoBuf;

namespace QuateVia.Protobuf.Player
{
    [ProtoContract]
    public class ProtoAvatarSettings
    {
        [ProtoMember(1, IsRequired = true)] public long playerID;
        [ProtoMember(2, IsRequired = true)] public byte gender;
        [ProtoMember(3, IsRequired = true)] public int hairColorPrefabID;
        [ProtoMember(4, IsRequired = true)] public int clothesColorPrefabID;
        [ProtoMember(5, IsRequired = true)] public int pantsColorPrefabID;
        [ProtoMember(6, IsRequired = true)] public int skinColor; // ARGB

        /// <summary>
        /// The field has no initializer, so it stays null when no items were written; check for
        /// null before use.
        /// </summary>
        [ProtoMember(7, IsRequired = false), DefaultValue(null)]
        public List<int> equippedItems;
    }
}
