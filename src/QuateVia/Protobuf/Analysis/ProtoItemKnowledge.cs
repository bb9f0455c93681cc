/*
 * Protobuf contract for one item's content, knowledge value, and counts of times shown and of
 * distractors.
 */
using ProtoBuf;

namespace QuateVia.Protobuf.Analysis
{
    [ProtoContract]
    public class ProtoItemKnowledge
    {
        [ProtoMember(1)] public string content;
        [ProtoMember(2)] public float knowledge;
        [ProtoMember(3)] public int shownCount;
        [ProtoMember(4)] public int distractorsCount;

        public ProtoItemKnowledge() { }

        public ProtoItemKnowledge(string content)
        {
            this.content = content;
        }
    }
}
