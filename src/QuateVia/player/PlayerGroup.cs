/*
 * Holds a named list of players and stores it as one protobuf file per group, which keeps only the
 * player IDs. Loading reads the file and resolves each ID through PlayerHandler.LoadPlayer. Any ID
 * that fails to load is dropped, and the file is rewritten straight away. Serialize goes the other
 * way and writes the IDs of the non-null players. The static helpers work on the raw proto files,
 * so they can change an ID or collect IDs across all groups without loading any players.
 */
using System;
using System.Collections.Generic;
using System.IO;
using QuateVia.files;
using QuateVia.ValtaNix.serialization;
using QuateVia.Protobuf.Player;
using UnityEngine;

namespace QuateVia.player
{
    public class PlayerGroup : IEquatable<PlayerGroup>, IGraphoSerializable
    {
        /// <summary>
        /// A name ending in this suffix marks the group as a default group, for example
        /// "Team_default".
        /// </summary>
        public const string DEFAULT_GROUP_SUFFIX = "_default";

        /// <summary>
        /// Loading from bytes can also rewrite the group file on disk if some players cannot be
        /// loaded (see Deserialize).
        /// </summary>
        public PlayerGroup(byte[] serializedData)
        {
            Deserialize(serializedData);
        }

        public PlayerGroup(string groupName)
        {
            // An empty name would give a file named just ".proto", so the name falls back to "A"
            // after logging an error.
            if (string.IsNullOrEmpty(groupName))
            {
                Debug.LogError("Group name cannot be empty");
                groupName = "A";
            }

            this.groupName = groupName;
            Players = new List<Player>();
        }

        internal bool isDefault
        {
            // The suffix must end the whole name, so "A_default" counts as a default group and
            // "A_default2" does not.
            get { return groupName.EndsWith(DEFAULT_GROUP_SUFFIX); }
        }

        public string groupName { get; set; }

        public List<Player> Players { get; set; }

        /// <summary>
        /// Groups compare by name only, and their player lists are ignored.
        /// </summary>
        public bool Equals(PlayerGroup other)
        {
            return other != null && groupName == other.groupName;
        }

        public void Deserialize(byte[] bytes)
        {
            // Null or empty input throws instead of giving an empty group.
            if (bytes == null || bytes.Length <= 0)
                throw new Exception("Trying to deserialize empty data");
            var protoGroup = ProtoSerializer.DeserializeProtoObject<ProtoPlayerGroup>(bytes);
            groupName = protoGroup.groupName;
            Players = new List<Player>();
            // If the proto holds no IDs, Players stays an empty list.
            if (protoGroup.playerIDs != null)
            {
                var corrupt = false;
                for (int i = 0; i < protoGroup.playerIDs.Count; i++)
                {
                    var id = protoGroup.playerIDs[i];
                    var player = PlayerHandler.LoadPlayer(id);
                    if (player != null)
                    {
                        Players.Add(player);
                    }
                    else
                    {
                        Debug.LogWarning("Could not load player " + id);
                        corrupt = true;
                    }
                }

                // The save rewrites the file with only the players that loaded, so a missing ID is
                // warned about once and then removed from disk. For example, stored IDs [1,2,3]
                // with player 2 missing are saved as [1,3].
                if (corrupt)
                {
                    Debug.Log("Processed corrupt player data, saving updated player group file.");
                    SaveToFile();
                }
            }
        }

        public GraphoSerializableID GetSerializableID()
        {
            return GraphoSerializableID.PlayerGroup;
        }

        public byte[] Serialize()
        {
            var protoPlayerGroup = new ProtoPlayerGroup();
            protoPlayerGroup.groupName = groupName;
            protoPlayerGroup.playerIDs = new List<long>();
            // Null entries are logged and skipped, so the saved ID count can be lower than
            // Players.Count.
            for (int i = 0; i < Players.Count; i++)
            {
                if (Players[i] != null)
                {
                    protoPlayerGroup.playerIDs.Add(Players[i].playerID);
                }
                else
                {
                    Debug.LogError(string.Concat("Player at index ", i, " in player group ", groupName, " is null!"));
                }
            }

            return ProtoSerializer.SerializeProtoObject(protoPlayerGroup);
        }

        /// <summary>
        /// Returns null when the file is missing or zero length. A non-empty file is deserialized,
        /// and that step may throw.
        /// </summary>
        public static PlayerGroup LoadPlayerGroup(string groupName)
        {
            var file = GetPlayerGroupFile(groupName);
            if (file.Exists && file.Length > 0)
            {
                var bytes = FileOperations.ReadBinaryFileBytesAuto(file);
                return new PlayerGroup(bytes);
            }

            Debug.Log("Player group file not found " + file.FullName);
            return null;
        }

        /// <summary>
        /// The file path comes from the current groupName, so changing the name makes the next save
        /// go to a different file.
        /// </summary>
        internal void SaveToFile()
        {
            var file = GetPlayerGroupFile(groupName);
            var bytes = Serialize();
            FileOperations.WriteBinaryFileAuto(bytes, file, FileFlags.Backup);
            Debug.Log("PlayerGroup file saved to " + file.FullName);
        }

        private static FileInfo GetPlayerGroupFile(string groupName)
        {
            // The path is the player groups directory plus groupName followed by ".proto".
            return new FileInfo(Path.Combine(DataStorage.Instance.GetPlayerGroupsDir().FullName, groupName + ".proto"));
        }

        /// <summary>
        /// Every entry in Players must be non-null, because each entry is dereferenced.
        /// </summary>
        public bool ContainsPlayerID(long playerID)
        {
            foreach (var player in Players)
            {
                if (player.playerID == playerID) return true;
            }

            return false;
        }

        internal bool ContainsPlayerName(string playerName)
        {
            foreach (var player in Players)
            {
                if (player.playerName == playerName) return true;
            }

            return false;
        }

        /// <summary>
        /// Returns the first player with this ID, or null if none matches.
        /// </summary>
        public Player GetPlayer(long playerID)
        {
            for (int i = 0; i < Players.Count; i++)
            {
                var player = Players[i];
                if (player.playerID == playerID)
                    return player;
            }

            return null;
        }

        /// <summary>
        /// The name match ignores case, while ContainsPlayerName compares exactly. So "Bob" finds
        /// "bob" here, but ContainsPlayerName("Bob") is false for "bob".
        /// </summary>
        public Player GetPlayer(string playerName)
        {
            for (int i = 0; i < Players.Count; i++)
            {
                var player = Players[i];
                if (player.playerName.Equals(playerName, StringComparison.InvariantCultureIgnoreCase))
                    return player;
            }

            return null;
        }

        /// <summary>
        /// Passing the list by ref lets a caller hand in null and get a new list back. A list that
        /// is passed in keeps its contents, and matches are added after them.
        /// </summary>
        internal void GetUnregisteredPlayers(ref List<Player> list)
        {
            if (list == null)
                list = new List<Player>();
            for (int i = 0; i < Players.Count; i++)
            {
                var player = Players[i];
                if (!player.IsRegistered)
                    list.Add(player);
            }
        }

        public bool HasUnregisteredPlayers()
        {
            for (int i = 0; i < Players.Count; i++)
            {
                var player = Players[i];
                if (!player.IsRegistered)
                    return true;
            }

            return false;
        }

        /// <summary>
        /// Works on the raw file without loading any players, so it still works when those players
        /// cannot be read.
        /// </summary>
        public static void FixPlayerID(FileInfo file, long oldID, long newID)
        {
            if (file == null || !file.Exists || file.Length <= 0)
                throw new IOException("Invalid player group file");
            var fileData = FileOperations.ReadBinaryFileBytesAuto(file);
            if (fileData == null || fileData.Length <= 0)
                throw new Exception("Trying to deserialize empty data");
            var protoGroup = ProtoSerializer.DeserializeProtoObject<ProtoPlayerGroup>(fileData);
            if (protoGroup.playerIDs != null && protoGroup.playerIDs.Contains(oldID))
            {
                // Only the first occurrence is removed, and newID is added at the end, so the
                // order changes. For example, [5,7,9] with 7 changed to 12 becomes [5,9,12]. The
                // file is written only if oldID was present.
                protoGroup.playerIDs.Remove(oldID);
                protoGroup.playerIDs.Add(newID);
                var bytes = ProtoSerializer.SerializeProtoObject(protoGroup);
                FileOperations.WriteBinaryFileAuto(bytes, file, FileFlags.Backup);
            }
        }

        /// <summary>
        /// Collects IDs from every non-empty .proto file in the groups directory. An ID that
        /// belongs to two groups appears twice, and a missing directory gives an empty list.
        /// </summary>
        internal static List<long> GetAllPlayersInGroups()
        {
            var list = new List<long>();
            var dir = DataStorage.Instance.GetPlayerGroupsDir();
            if (dir.Exists)
            {
                var groupFiles = dir.GetFiles("*.proto");
                foreach (var file in groupFiles)
                {
                    if (file.Exists && file.Length > 0)
                    {
                        var bytes = FileOperations.ReadBinaryFileBytesAuto(file);
                        var protoGroup = ProtoSerializer.DeserializeProtoObject<ProtoPlayerGroup>(bytes);
                        if (protoGroup.playerIDs != null) list.AddRange(protoGroup.playerIDs);
                    }
                }
            }

            return list;
        }
    }
}
