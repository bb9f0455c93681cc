/*
 * Protobuf container holding the list of stored user accounts.
 */
using System.Collections.Generic;
using ProtoBuf;

namespace QuateVia.Protobuf.User
{
    [ProtoContract]
    public class ProtoUsersSave
    {
		[ProtoMember(1)]
		public List<ProtoUser> users;
    }
}
