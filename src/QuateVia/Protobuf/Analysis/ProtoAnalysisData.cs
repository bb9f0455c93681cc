/*
 * Protobuf contract for a player's analysis data: per-item knowledge, distractor statistics and
 * module times keyed by string, game, level, trial and selectable trial time totals, and a list of
 * adaptation states.
 */
using System.Collections.Generic;
using ProtoBuf;

namespace QuateVia.Protobuf.Analysis
{
    [ProtoContract]
    public class ProtoAnalysisData
    {
        /// <summary>
        /// Members marked IsRequired are written even when zero.
        /// </summary>
        [ProtoMember(1, IsRequired = true)] public long playerID;
        [ProtoMember(2)] public Dictionary<string, ProtoItemKnowledge> itemKnowledge;
        [ProtoMember(3)] public Dictionary<string, ProtoItemDistractorKnowledge> itemDistractorKnowledge;
        [ProtoMember(4)] public Dictionary<string, ProtoModuleTime> moduleTimes;
        [ProtoMember(5, IsRequired = true)] public long totalGameTime;
        [ProtoMember(6, IsRequired = true)] public long totalLevelTime;
        [ProtoMember(7, IsRequired = true)] public long totalTrialTime;
        [ProtoMember(8, IsRequired = true)] public long totalTrialSelectableTime;
        [ProtoMember(9)] public List<ProtoDimensionAdaptationState> dimensionAdaptationStates;
    }
}
