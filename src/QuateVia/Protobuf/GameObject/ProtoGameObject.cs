/*
 * Protobuf contract for one scene object's saved state: its name, scene ID, active flag,
 * transform, parent scene ID and opaque extra bytes.
 */
using ProtoBuf;

namespace QuateVia.Protobuf.GameObject
{
    [ProtoContract]
    [ProtoInclude(100, typeof(ProtoDynamicPrefab))]
    public class ProtoGameObject
    {
        [ProtoMember(1)] public string name;
        [ProtoMember(2, IsRequired = true)] public int objectSceneID;
        [ProtoMember(3, IsRequired = true)] public bool isActive;
        [ProtoMember(4)] public ProtoVector3 position;
        [ProtoMember(5)] public ProtoQuaternion rotation;
        [ProtoMember(6)] public ProtoVector3 scale;
        [ProtoMember(7, IsRequired = true)] public int parentGameObjectSceneID;
        [ProtoMember(8)] public byte[] additionalDataBytes;
    }
}
