using ProtoBuf;

namespace QuateVia.Protobuf.GameObject
{
    // Registered with type key 2 in SaveDataSerializer; no code fills it yet.
    [ProtoContract]
    public class ProtoWorldState
    {
    }
}
