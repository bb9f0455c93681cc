/*
 * Protobuf contract counting how an item did as a target and as a distractor, with per-target
 * details in distractorData. HasData tells whether any trial has counted the item yet.
 */
using System.Collections.Generic;
using ProtoBuf;

namespace QuateVia.Protobuf.Analysis
{
    [ProtoContract]
    public class ProtoItemDistractorKnowledge
    {
        [ProtoMember(1)] public string itemName;
        [ProtoMember(2, IsRequired = true)] public int timesAppearedAsTarget;
        [ProtoMember(3, IsRequired = true)] public int timesCorrectAsTarget;
        [ProtoMember(4, IsRequired = true)] public int timesAppearedAsDistractorInAllTrials;
        [ProtoMember(5, IsRequired = true)] public int timesWronglySelectedAsDistractor;
        [ProtoMember(6, IsRequired = true)] public int timesAppearedAsDistractorInCorrectTrial;

        /// <summary>
        /// Starts empty for every instance, including ones made by either constructor.
        /// </summary>
        [ProtoMember(7)] public Dictionary<string, ProtoDistractorData> distractorData =
            new Dictionary<string, ProtoDistractorData>();

        /// <summary>
        /// The parameterless constructor is what the protobuf deserializer uses.
        /// </summary>
        public ProtoItemDistractorKnowledge() { }

        public ProtoItemDistractorKnowledge(string itemName)
        {
            this.itemName = itemName;
        }

        // True once the item has appeared in a trial, as target or as distractor.
        public bool HasData()
        {
            return timesAppearedAsTarget > 0 || timesAppearedAsDistractorInAllTrials > 0;
        }
    }
}
