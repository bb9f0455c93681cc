/*
 * Protobuf record of one user account: ID, name, device, refresh token, user type, a time stamp,
 * and player groups with the current one named.
 */
using System.Collections.Generic;
using ProtoBuf;

namespace QuateVia.Protobuf.User
{
    [ProtoContract]
    public class ProtoUser
    {
		[ProtoMember(1, IsRequired = true)]
		public long userID;

		[ProtoMember(2)]
		public string userName;

		// Last player profile update on the server, in ticks
		[ProtoMember(3, IsRequired = true)]
		public long timeStamp;

		[ProtoMember(4)]
		public string deviceName;

		[ProtoMember(5)]
		public string refreshToken;

		/// <summary>
		/// Required, so a user type of 0 is still written.
		/// </summary>
		[ProtoMember(6, IsRequired = true)]
		public byte userType;

		[ProtoMember(7)]
		public List<string> playerGroups;

		[ProtoMember(8)]
		public string currentPlayerGroupName;
    }
}
