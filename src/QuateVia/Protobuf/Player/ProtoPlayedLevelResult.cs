/*
 * Protobuf record of one played level's score: a time stamp and the counts of correct and wrong
 * answers, with the correct share computed on demand.
 */
using ProtoBuf;

namespace QuateVia.Protobuf.Player
{
    [ProtoContract]
    public class ProtoPlayedLevelResult
    {
        [ProtoMember(1, IsRequired = true)] public long timeStamp;
        [ProtoMember(2, IsRequired = true)] public short correct;
        [ProtoMember(3, IsRequired = true)] public short wrong;

        public ProtoPlayedLevelResult() { }

        public ProtoPlayedLevelResult(short correct, short wrong, long timeStamp)
        {
            this.correct = correct;
            this.wrong = wrong;
            this.timeStamp = timeStamp;
        }

        // Share of correct answers, 0..1.
        public float Percentage
        {
            get
            {
                // Summing into an int avoids short overflow, and zero answers give 0 instead of a
                // division by zero; e.g. 3 correct and 1 wrong give 3 / 4 = 0.75.
                int total = correct + wrong;
                return total > 0 ? (float)correct / total : 0f;
            }
        }
    }
}
