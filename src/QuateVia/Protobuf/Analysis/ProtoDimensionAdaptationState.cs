/*
 * One adaptation snapshot: when it was taken, the play time at that point, and a value per
 * dimension.
 */
using ProtoBuf;

namespace QuateVia.Protobuf.Analysis
{
    [ProtoContract]
    public class ProtoDimensionAdaptationState
    {
        [ProtoMember(1, IsRequired = true)] public long date; // ticks
        [ProtoMember(2, IsRequired = true)] public long totalPlayTime;
        [ProtoMember(3)] public short[] dimensions;
    }
}
