using ProtoBuf;

namespace QuateVia.Protobuf.Analysis
{
    // How an item did as a distractor of one target.
    [ProtoContract]
    public class ProtoDistractorData
    {
        /// <summary>
        /// All three counts are required, so zero counts are still written.
        /// </summary>
        [ProtoMember(1, IsRequired = true)] public int timesAppearedInAllTrials;
        [ProtoMember(2, IsRequired = true)] public int timesWronglySelected;
        [ProtoMember(3, IsRequired = true)] public int timesAppearedInCorrectTrial;
    }
}
