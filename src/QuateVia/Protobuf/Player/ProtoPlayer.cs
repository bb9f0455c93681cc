/*
 * Protobuf record of one player profile: server and local IDs, name, gender, creation time, an
 * analysis-exclusion flag and extra free text.
 */
using ProtoBuf;

namespace QuateVia.Protobuf.Player
{
    [ProtoContract]
    public class ProtoPlayer
    {
        [ProtoMember(1, IsRequired = true)] public long playerID;
        [ProtoMember(2)] public long localPlayerID;
        [ProtoMember(3)] public string playerName;
        [ProtoMember(4, IsRequired = true)] public byte gender;
        [ProtoMember(5)] public bool excludeFromAnalysis;
        [ProtoMember(6, IsRequired = true)] public long created;
        [ProtoMember(7)] public string additionalText;
    }
}
