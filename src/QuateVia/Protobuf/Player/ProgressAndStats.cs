/*
 * Protobuf-net contracts for player progress: a summary with one field marked required, total play
 * time, and a fuller overview whose fields are all optional, holding picture bytes, time totals, a
 * correct percentage, a timestamp and string-keyed maps.
 */
using System.Collections.Generic;
using System.ComponentModel;
using ProtoBuf;

namespace QuateVia.Protobuf.Player
{
    [ProtoContract]
    public class ProtoPlayerProgressSummary
    {
		[ProtoMember(1, IsRequired = true)]
		public long totalPlayTime;
    }

    [ProtoContract]
    public class ProtoProgressOverview
    {
		[ProtoMember(1, IsRequired = false)]
		public byte[] playerPicture;

		[ProtoMember(2, IsRequired = false)]
		public long totalPlayTime;

		[ProtoMember(3, IsRequired = false)]
		public long totalLevelTime;

		[ProtoMember(4, IsRequired = false)]
		public float totalCorrectPercentage;

		[ProtoMember(5, IsRequired = false)]
		public long timeStamp;

		[ProtoMember(6, IsRequired = false)]
		public Dictionary<string, string> stringsMap;

		/// <summary>
		/// With DefaultValue(0), protobuf-net skips writing a version of 0, so a reader sees 0
		/// whether the field was absent or zero.
		/// </summary>
		[ProtoMember(7, IsRequired = false), DefaultValue(0)]
		public int playerStatsDataVersion;

		[ProtoMember(8, IsRequired = false), DefaultValue(null)]
		public Dictionary<string, byte[]> varyingData;
    }
}
