/*
 * Protobuf form of a 3D vector with three required floats, so zero components are still written.
 */
using ProtoBuf;

namespace QuateVia.Protobuf.GameObject
{
    [ProtoContract]
    public class ProtoVector3
    {
        [ProtoMember(1, IsRequired = true)] public float x;
        [ProtoMember(2, IsRequired = true)] public float y;
        [ProtoMember(3, IsRequired = true)] public float z;

        public ProtoVector3() { }

        /// <summary>
        /// Convenience constructor for code that builds a vector directly.
        /// </summary>
        public ProtoVector3(float x, float y, float z)
        {
            this.x = x;
            this.y = y;
            this.z = z;
        }
    }
}
