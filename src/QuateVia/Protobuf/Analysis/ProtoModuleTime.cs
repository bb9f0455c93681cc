/*
 * Protobuf contract for one module's total time in milliseconds. Explicit casts convert it to and
 * from a long; casting from a long leaves moduleName null.
 */
using ProtoBuf;

namespace QuateVia.Protobuf.Analysis
{
    [ProtoContract]
    public struct ProtoModuleTime
    {
        [ProtoMember(1)] public string moduleName;
        [ProtoMember(2, IsRequired = true)] public long totalModuleTime; // ms

        public static explicit operator long(ProtoModuleTime time)
        {
            return time.totalModuleTime;
        }

        public static explicit operator ProtoModuleTime(long totalModuleTime)
        {
            return new ProtoModuleTime { totalModuleTime = totalModuleTime };
        }
    }
}
