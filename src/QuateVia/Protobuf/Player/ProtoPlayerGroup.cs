/*
 * Protobuf-net contract for a named group, with its name marked required and an optional list of
 * player IDs.
 */
using System.Collections.Generic;
using System.ComponentModel;
using ProtoBuf;

namespace QuateVia.Protobuf.Player
{
    [ProtoContract]
    public class ProtoPlayerGroup
    {
		[ProtoMember(1, IsRequired = true)]
		public string groupName;

		[ProtoMember(2, IsRequired = false), DefaultValue(null)]
		public List<long> playerIDs;
    }
}
