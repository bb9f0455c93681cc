/*
 * Protobuf contract pairing an item name with its knowledge percent.
 */
using ProtoBuf;

namespace QuateVia.Protobuf.Analysis
{
    [ProtoContract]
    public class ProtoKnowledgeData
    {
        [ProtoMember(1)] public string itemName;
        [ProtoMember(2, IsRequired = true)] public float knowledgePercent;
    }
}
