/*
 * Protobuf record of one trial in a ProtoMiniLog: the target and chosen items, whether the answer
 * was correct, and its timings.
 */
using ProtoBuf;

namespace QuateVia.Protobuf.Logging
{
    [ProtoContract]
    public class ProtoMiniLogTrial
    {
        // Target items joined with '|'
        [ProtoMember(1, IsRequired = false)]
        public string target;

        // Selected items joined with '|'
        [ProtoMember(2, IsRequired = false)]
        public string answer;

        [ProtoMember(3, IsRequired = true)]
        public bool answerWasCorrect;

        [ProtoMember(4, IsRequired = true)]
        public float trialTime;

        [ProtoMember(5, IsRequired = true)]
        public float trialSelectableTime;

        /// <summary>
        /// Not required, so a zero pause time can be left out of the stream and reads back as 0.
        /// </summary>
        [ProtoMember(6, IsRequired = false)]
        public float pauseTime;
    }
}
