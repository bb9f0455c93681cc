/*
 * Two standalone protobuf-net contracts. One holds a timed scale change for a single avatar body
 * part, and the other holds a shop's progress with its card prefab IDs.
 */
using System.Collections.Generic;
using ProtoBuf;
using QuateVia.Protobuf.GameObject;

namespace QuateVia.Protobuf
{
    [ProtoContract]
    public class ProtoTimedAvatarScaler
    {
        [ProtoMember(1, IsRequired = true)] public float startTimeStamp;
        [ProtoMember(2, IsRequired = true)] public float durationInMinutes;
        [ProtoMember(3, IsRequired = true)] public ProtoVector3 targetScaleMul;
        [ProtoMember(4, IsRequired = true)] public byte avatarBodyPart;
    }

    [ProtoContract]
    public class ProtoShopProgress
    {
        [ProtoMember(1, IsRequired = true)] public string shopName;
        [ProtoMember(2, IsRequired = true)] public int shopProgress;
        /// <summary>
        /// Written as repeated field 3. An empty list writes no entries.
        /// </summary>
        [ProtoMember(3, IsRequired = true)] public List<int> cardPrefabIDs;
    }
}
