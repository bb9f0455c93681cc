/*
 * Protobuf form of a rotation quaternion as four floats; every component is required, so all four
 * are written even when zero.
 */
using ProtoBuf;

namespace QuateVia.Protobuf.GameObject
{
    [ProtoContract]
    public class ProtoQuaternion
    {
        [ProtoMember(1, IsRequired = true)] public float x;
        [ProtoMember(2, IsRequired = true)] public float y;
        [ProtoMember(3, IsRequired = true)] public float z;
        [ProtoMember(4, IsRequired = true)] public float w;

        /// <summary>
        /// protobuf-net needs this parameterless constructor to create the object before it fills
        /// the fields on read.
        /// </summary>
        public ProtoQuaternion() { }

        public ProtoQuaternion(float x, float y, float z, float w)
        {
            this.x = x;
            this.y = y;
            this.z = z;
            this.w = w;
        }
    }
}
