/*
 * Protobuf-net contract carrying a game ID and a user ID, both marked required.
 */
using ProtoBuf;

namespace QuateVia.Protobuf.User
{
    [ProtoContract]
    public class ProtoUserAutoLogin
    {
		[ProtoMember(1, IsRequired = true)]
		public long gameID;

		[ProtoMember(2, IsRequired = true)]
		public long userID;
    }
}
