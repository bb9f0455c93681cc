/*
 * Serializes one player's ID as required protobuf field 1, alongside a list of mini logs as
 * optional field 2.
 */
using ProtoBuf;
using System.Collections.Generic;
using System.ComponentModel;

namespace QuateVia.Protobuf.Logging
{
    [ProtoContract]
    public class ProtoMiniLogArchive
    {
        /// <summary>
        /// protobuf-net uses this parameterless constructor when it builds instances during
        /// deserialization.
        /// </summary>
        public ProtoMiniLogArchive() { }

        public ProtoMiniLogArchive(long playerID)
        {
            this.playerID = playerID;
        }

        [ProtoMember(1, IsRequired = true)]
        public long playerID;

        [ProtoMember(2, IsRequired = false)]
        [DefaultValue(null)]
        public List<ProtoMiniLog> miniLogs = new List<ProtoMiniLog>();
    }
}
