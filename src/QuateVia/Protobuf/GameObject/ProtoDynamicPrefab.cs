/*
 * Protobuf-net contract that adds a prefab asset path, field tag 1, to ProtoGameObject.
 */
using ProtoBuf;

namespace QuateVia.Protobuf.GameObject
{
    [ProtoContract]
    public class ProtoDynamicPrefab : ProtoGameObject
    {
        [ProtoMember(1)] public string prefabAssetPath;
    }
}
