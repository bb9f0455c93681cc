using QuateVia.Protobuf.GameObject;
using UnityEngine;

namespace QuateVia.ValtaNix.serialization
{
    /// <summary>
    /// Field-by-field copies between the protobuf and Unity types, with components mapped one to
    /// one in x, y, z, w order.
    /// </summary>
    public static class ProtoConversion
    {
        /// <summary>
        /// Converts ProtoVector3 to UnityEngine.Vector3.
        /// </summary>
        public static Vector3 ProtoToVec3(ProtoVector3 v)
        {
            return new Vector3(v.x, v.y, v.z);
        }

        /// <summary>
        /// Convert ProtoQuaternion to UnityEngine.Quaternion.
        /// </summary>
        public static Quaternion ProtoToQuaternion(ProtoQuaternion q)
        {
            // Components are copied as they are, with no normalisation, so a stored rotation comes
            // back unchanged.
            return new Quaternion(q.x, q.y, q.z, q.w);
        }

        /// <summary>
        /// Convert UnityEngine.Vector3 to ProtoVector3.
        /// </summary>
        public static ProtoVector3 Vec3ToProto(Vector3 vec)
        {
            return new ProtoVector3(vec.x, vec.y, vec.z);
        }

        /// <summary>
        /// Convert UnityEngine.Quaternion to ProtoQuaternion.
        /// </summary>
        public static ProtoQuaternion QuaternionToProto(Quaternion q)
        {
            return new ProtoQuaternion(q.x, q.y, q.z, q.w);
        }
    }
}
