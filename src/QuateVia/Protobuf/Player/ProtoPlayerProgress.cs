/*
 * Protobuf-net contracts for saved player progress. A root record carries the player ID, coin
 * count and timestamp, a list of typed byte payloads, and an optional map of per-level play counts
 * and results.
 */
using System.Collections.Generic;
using ProtoBuf;

namespace QuateVia.Protobuf.Player
{
    [ProtoContract]
    public class ProtoPlayerProgress
    {
        /// <summary>
        /// IsRequired makes protobuf-net write these values even when they equal the default, such
        /// as zero.
        /// </summary>
        [ProtoMember(1, IsRequired = true)] public long playerID;
        [ProtoMember(2, IsRequired = true)] public int coinCount;
        [ProtoMember(3, IsRequired = true)] public long timeStamp;

        [ProtoMember(4, IsRequired = true)]
        public List<ProtoPlayerProgressData> progressData;

        /// <summary>
        /// This is the only member here not marked required, and a null value writes nothing.
        /// </summary>
        [ProtoMember(5, IsRequired = false)] public ProtoPlayedLevels playedLevels;
    }

    [ProtoContract]
    public class ProtoPlayerProgressData
    {
        [ProtoMember(1, IsRequired = true)] public ushort progressID;
        [ProtoMember(2, IsRequired = true)] public byte dataType;
        /// <summary>
        /// This contract treats the payload as raw bytes; any meaning comes from the code that
        /// reads them.
        /// </summary>
        [ProtoMember(3, IsRequired = true)] public byte[] bytes;
    }

    [ProtoContract]
    public class ProtoPlayedLevels
    {
        [ProtoMember(1, IsRequired = true)] public Dictionary<string, ProtoPlayedLevel> levels;
    }

    [ProtoContract]
    public class ProtoPlayedLevel
    {
        [ProtoMember(1, IsRequired = true)] public string levelName;
        [ProtoMember(2, IsRequired = true)] public short timesTried;
        [ProtoMember(3, IsRequired = true)] public short timesPassedOrSkipped;

        /// <summary>
        /// The field starts as an empty list, so it is never null. When protobuf-net decodes into
        /// an existing list, it appends the items.
        /// </summary>
        [ProtoMember(4, IsRequired = true)] public List<ProtoPlayedLevelResult> levelResults =
            new List<ProtoPlayedLevelResult>();
    }
}
