/*
 * Holds one player's progress: a coin count, a played-levels record, a last-change timestamp and a
 * dictionary of arbitrary values keyed by ProgressID. Mutations go through Changed, which forwards
 * to the base class and then stamps lastPlayedTimeStamp with the current UTC time; the
 * played-levels object is wired to call it too. Serialize turns the whole state into a protobuf
 * message, writing each dictionary value with GraphoSerializer next to a type byte, and
 * Deserialize reverses that. The static LoadFromFile methods and SaveToDisk move those bytes to
 * and from a per-player file under one shared static lock. Helper methods build counters, lists,
 * trigger sets and lazily defaulted settings on top of GetSetting and SetSetting.
 */
using System;
using System.Collections.Generic;
using System.IO;
using QuateVia.adaptation;
using QuateVia.Analysis;
using QuateVia.files;
using QuateVia.ValtaNix;
using QuateVia.ValtaNix.serialization;
using QuateVia.Protobuf.Player;
using Quatevia.levels;
using ProtoBuf;
using UnityEngine;

namespace QuateVia.player
{
    
    /// <summary>
    /// Progress data for single player.
    /// Uses generic data storage. Can be set without limitations from any class
    /// and Can contain almost anything (e.g. task class variables).
    /// 
    /// Changes in data can be observed by adding events to 
    /// </summary>
    public class PlayerProgress : ChangeablePlayerData, IGraphoSerializable
    {
        public const string PROGRESS_FILE_NAME = "playerprogress.proto";
        /// <summary>
        /// Shared by every instance, so a read in LoadFromFile and a write in SaveToDisk, for any
        /// player, never overlap within the process.
        /// </summary>
        private static object fileLockObject = new object();
        public const int VERSION = 1;
        
        public delegate void CoinCountChangeDelegate(int change);
        /// <summary>
        /// Receives the signed delta passed to ChangeCoinCount, not the new total; listeners read
        /// CoinCount for the total.
        /// </summary>
        public event CoinCountChangeDelegate CoinCountChangeListener = null;

        public int CoinCount { get; private set; }

        public PlayedLevels playedLevels
        {
            get { return _playedLevels; }
        }

        public DateTime lastPlayedTimeStamp { get; private set; }

        /// <summary>
        /// Values may be of any type; entries that GraphoSerializer cannot write are skipped by
        /// Serialize and lost from the saved data.
        /// </summary>
        private Dictionary<ProgressID, object> progressData = new Dictionary<ProgressID, object>(new ProgressIDComparer());

        private PlayedLevels _playedLevels;

        /// <summary>
        /// Leaves PlayerID unset and _playedLevels null; LoadFromFile uses it only right before
        /// calling Deserialize, which fills both.
        /// </summary>
        public PlayerProgress() : base() {}

        public PlayerProgress(long playerID) : base()
        {
            PlayerID = playerID;
            _playedLevels = new PlayedLevels(PlayerID);
            // Forwards any played-levels change so it also refreshes lastPlayedTimeStamp and
            // reaches the base change handling.
            _playedLevels.changedListener += ()=> Changed();
        }
        
        public void Deserialize(byte[] bytes)
        {
            // Null or empty input leaves the current state untouched, including existing progress
            // entries.
            if (bytes == null || bytes.Length <= 0)
                return;
            
            // Cleared before reading so entries from a previous state do not survive into the
            // loaded one.
            progressData = new Dictionary<ProgressID, object>(new ProgressIDComparer());
            
            ProtoPlayerProgress protoProgress = ProtoSerializer.DeserializeProtoObject<ProtoPlayerProgress>(bytes);
            
            this.PlayerID = protoProgress.playerID;
            this.CoinCount = protoProgress.coinCount;
			// The stored value is DateTime ticks as written by Serialize; the rebuilt DateTime has
			// Kind Unspecified even though Changed records UTC.
			this.lastPlayedTimeStamp = new DateTime(protoProgress.timeStamp);

            // A fresh PlayedLevels replaces any previous one, and the change handler is attached
            // only after its Deserialize, so any change events raised while loading are not
            // forwarded.
            _playedLevels = new PlayedLevels(PlayerID);
            _playedLevels.Deserialize(protoProgress.playedLevels);
            _playedLevels.changedListener += ()=> Changed();

            // A message with no entries may carry a null list; the dictionary then simply stays
            // empty.
            if (protoProgress.progressData != null)
            {
                foreach (ProtoPlayerProgressData data in protoProgress.progressData)
                {
                    LoadData(data);
                }
            }
        }

        /// <summary>
        /// Decodes one entry using its stored type byte. An entry that throws is logged and skipped
        /// and one that reads as null is dropped, so one bad entry never stops the rest from
        /// loading; a repeated progressID keeps the last one read.
        /// </summary>
        private void LoadData(ProtoPlayerProgressData data)
        {
            using (MemoryStream ms = new MemoryStream(data.bytes, 0, data.bytes.Length))
            {
                using (BinaryReader reader = new BinaryReader(ms))
                {
                    try
                    {
                        object obj = GraphoSerializer.Read(reader, (DataType) data.dataType);
                        if (obj != null)
                        {
                            progressData[(ProgressID) data.progressID] = obj;
                        }
                    }
                    catch (Exception e)
                    {
                        Debug.LogException(e);
                    }
                }
            }
        }
		
		public override byte[] Serialize()
        {
            ProtoPlayerProgress protoProgress = new ProtoPlayerProgress();
            protoProgress.playerID = PlayerID;
            protoProgress.coinCount = CoinCount;
            protoProgress.playedLevels = _playedLevels.Serialize();
            
            protoProgress.progressData = new List<ProtoPlayerProgressData>();
            protoProgress.timeStamp = lastPlayedTimeStamp.Ticks;

            foreach (KeyValuePair<ProgressID, object> keyValuePair in progressData)
            {
                ProgressID key = keyValuePair.Key;
                object data = keyValuePair.Value;

                ProtoPlayerProgressData protoData = new ProtoPlayerProgressData();
                // Keys are stored as ushort, so a ProgressID value must fit in 0–65535 to come
                // back unchanged.
                protoData.progressID = (ushort) key;
                
                using (MemoryStream ms = new MemoryStream())
                {
                    using (BinaryWriter writer = new BinaryWriter(ms))
                    {
                        try
                        {
                            // The type byte recorded here is what LoadData later hands to
                            // GraphoSerializer.Read, so it must describe exactly how the bytes
                            // were written.
                            DataType type = data.GetDataType();
                            protoData.dataType = (byte) type;
                            GraphoSerializer.Write(writer, type, data);
                        }
                        catch (Exception exception)
                        {
                            Debug.LogError("Failed to serialize " + key);
                            Debug.LogException(exception);
                            // Skips only this entry; the using blocks still dispose the writer and
                            // stream, and the remaining entries are still serialized.
                            continue;
                        }
                    }
                    // Taken after the writer is disposed so everything it wrote is in the stream;
                    // MemoryStream.ToArray still works on a closed stream.
                    protoData.bytes = ms.ToArray();
                }
                
                protoProgress.progressData.Add(protoData);
            }
            
            return ProtoSerializer.SerializeProtoObject(protoProgress);
        }

        public bool Contains(ProgressID key)
        {
            return progressData.ContainsKey(key);
        }

        /// <summary>
        /// Returns defaultValue when the key is missing or the stored object cannot be cast to T.
        /// Unboxing is strict, so an int stored and asked for as long logs the mismatch and yields
        /// the default. A reference-type result is the stored object itself, so mutating it changes
        /// progress without raising Changed.
        /// </summary>
        public T GetSetting<T>(ProgressID key, T defaultValue = default(T))
        {
            if (progressData.ContainsKey(key))
            {
                try
                {
                    return (T)progressData[key];
                }
                catch (InvalidCastException e)
                {
                    Debug.LogError(string.Format("Type of {0} changed? Expecting {1}, got {2}", key.ToString(), typeof(T), progressData[key].GetType()));
                    Debug.LogException(e);
                }
            }
            return defaultValue;
        }
        
        /// <summary>
        /// Every accepted value raises Changed with the given importance; AddToList and
        /// SaveTaskCoinCount rely on that when they pass back the same list or dictionary they just
        /// mutated.
        /// </summary>
        public void SetSetting(ProgressID key, object value, DataChangeImportance importance = DataChangeImportance.Normal)
        {
            // Null is a special case and indicates removal of a setting
            if (value == null)
            {
                RemoveSetting(key, importance);
            }
            else
            {
                object currentValue;
                // Don't do anything if the value doesn't change
                if (progressData.TryGetValue(key, out currentValue))
                {
                    // (a collection or an object changed in place is the same object, but it has changed)
                    if (value.Equals(currentValue) && (value is ValueType || value is string))
                    {
                        return;
                    }
                }

                progressData[key] = value;
                Changed(importance);
            }
        }
        
        /// <summary>
        /// Runs the base change handling first, then stamps UTC now, so every SetSetting,
        /// RemoveSetting, AddTrigger, coin change and played-levels change refreshes the timestamp.
        /// </summary>
        protected override void Changed(DataChangeImportance importance = DataChangeImportance.Normal)
		{
			base.Changed (importance);
			
			lastPlayedTimeStamp = DateTime.UtcNow;
		}
        
        /// <summary>
        /// Raises Changed even when the key was not present.
        /// </summary>
        public void RemoveSetting(ProgressID key, DataChangeImportance importance = DataChangeImportance.Normal)
        {
            progressData.Remove(key);
            Changed(importance);
        }

        public bool IsHelpPlayed(string helpText)
        {
            // A missing or wrongly typed setting counts as nothing played; a tutorial counts only
            // if its entry is present and true.
            Dictionary<string, bool> playedTutorials = GetSetting(ProgressID.helpPlayed, (Dictionary<string, bool>) null);
            return playedTutorials != null && playedTutorials.ContainsKey(helpText) && playedTutorials[helpText];
        }

        /// <summary>
        /// Missing counters start at 0: on an absent key, a change of -1 stores -1; with 3 stored,
        /// a change of 2 stores 5.
        /// </summary>
        internal void ChangeCounter(ProgressID key, int change)
        {
            int value = GetSetting(key, 0);
            value += change;
            SetSetting(key, value);
        }

        /// <summary>
        /// Appends the slot to the level's list, creating the list and dictionary as needed;
        /// calling twice with slot 2 for one level stores [2, 2]. The whole dictionary is written
        /// back through SetSetting so Changed fires.
        /// </summary>
        internal void SaveTaskCoinCount(string levelName, int currentSlot)
        {
            Dictionary<string, List<int>> taskCoinCounts = GetSetting(ProgressID.taskCoinCount, new Dictionary<string, List<int>>());
            List<int> taskCoinCount = null;

            if (taskCoinCounts.ContainsKey(levelName))
            {
                taskCoinCount = taskCoinCounts[levelName];
            }
            else
            {
                taskCoinCount = new List<int>();
            }
            taskCoinCount.Add(currentSlot);
            taskCoinCounts[levelName] = taskCoinCount;
            SetSetting(ProgressID.taskCoinCount, taskCoinCounts);
        }

        internal List<int> GetTaskCoinCount(string levelName)
        {
            // Any stored taskCoinCountLastResetTime entry makes this return null for every level,
            // whatever taskCoinCount holds.
            if (progressData.ContainsKey(ProgressID.taskCoinCountLastResetTime))
            {
                return null;
            }
            Dictionary<string, List<int>> taskCoinCounts = GetSetting(ProgressID.taskCoinCount, (Dictionary<string, List<int>>) null);
            if (taskCoinCounts == null || !taskCoinCounts.ContainsKey(levelName))
            {
                return null;
            }
            // Returns the stored list itself, not a copy; edits to it are included in the next
            // Serialize but raise no Changed.
            return taskCoinCounts[levelName];
        }

        /// <summary>
        /// Listeners run before Changed, so they see the new CoinCount but still the old
        /// lastPlayedTimeStamp.
        /// </summary>
        public void ChangeCoinCount(int deltaCoins)
        {
            CoinCount += deltaCoins;
            if (CoinCountChangeListener != null)
                CoinCountChangeListener(deltaCoins);
            
            Changed();
        }
        
        private static FileInfo GetPlayerProgressFile(long playerID)
        {
            FileInfo playerProgressDataFile = DataStorage.Instance.GetPlayerGameFile(playerID, PROGRESS_FILE_NAME);
            return playerProgressDataFile;
        }

        /** Deserializes the data that Serializes to file */
        public static PlayerProgress LoadFromFile(long playerID)
        {
            FileInfo playerProgressFile = GetPlayerProgressFile(playerID);
            if (Game.IsDebugBuild)
            {
                Debug.Log(string.Format("Loading local player progress ({0})", playerID));
            }
            PlayerProgress progress = LoadFromFile(playerProgressFile);
            if (progress == null)
            {
                progress = new PlayerProgress(playerID);
            }
            return progress;
        }
        
         /** Deserializes the data that Serializes to file */
        public static PlayerProgress LoadFromFile(FileInfo file)
        {
            try
            {
                // An absent or zero-length file is not an error and returns null without renaming
                // anything.
                if (file.Exists && file.Length > 0)
                {
                    byte[] bytes = null;

                    // Only the file read is under the lock; decoding happens outside it.
                    lock (fileLockObject)
                    {
                        bytes = FileOperations.ReadBinaryFileBytesAuto(file);
                    }
                    PlayerProgress playerProgress = new PlayerProgress();
                    playerProgress.Deserialize(bytes);
                    return playerProgress;
                }
            }
            catch (Exception e)
            {
                Debug.LogException(e);
                // A file that fails to read or decode is moved to a backup name, so the next load
                // starts from fresh progress instead of failing on the same file again.
                if (file != null && file.Exists)
                {
                    string newFileName = FileOperations.GetBakFileName(file.FullName);
                    Debug.LogError(string.Format("Could not load player progress, renaming {0} to {1}", file.FullName,
                        newFileName));
                    file.MoveTo(newFileName);
                }
            }
            return null;
        }

        /** Serializes the data and saves it to file */
        public override void SaveToDisk(byte[] data)
        {
            // Writes the given bytes to the file for PlayerID under the shared lock; any exception
            // is logged and not rethrown, so the caller gets no failure signal.
            try
            {
                if (Game.IsDebugBuild)
                {
                    Debug.Log(string.Format("Saving player progress locally ({0})", PlayerID));
                }

                FileInfo playerProgressFile = GetPlayerProgressFile(PlayerID);
                lock (fileLockObject)
                {
                    FileOperations.WriteBinaryFileAuto(data, playerProgressFile,
                        FileOperations.DefaultFileFlags);
                }
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
        }

        /// <summary>
        /// Adds a name once to the string list under progressID, editing the stored list in place
        /// and assigning it back directly rather than through SetSetting, always with Critical
        /// importance. A name already present returns without raising Changed. The key must hold a
        /// List&lt;string&gt; or nothing.
        /// </summary>
        public void AddTrigger(ProgressID progressID, string triggerName)
        {
            object existingTriggers;
            progressData.TryGetValue(progressID, out existingTriggers);
            List<string> triggers = (List<string>) existingTriggers;
            if (triggers == null)
            {
                triggers = new List<string>();
            }
            else if (triggers.Contains(triggerName))
            {
                return;
            }
            
            triggers.Add(triggerName);
            progressData[progressID] = triggers;
            
            Changed(DataChangeImportance.Critical);
        }
        
        /// <summary>
        /// True only if every given name is in the stored list, matched by ordinal string equality.
        /// A missing key or empty list gives false even when no names are passed, while a non-empty
        /// list with no names passed gives true.
        /// </summary>
        public bool CheckTriggers(ProgressID progressID, params string[] triggerNames)
        {
            if (!progressData.ContainsKey(progressID))
            {
                return false;
            }

            List<string> triggers = (List<string>) progressData[progressID];
            if (triggers == null || triggers.Count <= 0)
            {
                return false;
            }
            
            foreach (string trigger in triggerNames)
            {
                bool hasTrigger = false;
                for (int i = 0; i < triggers.Count; i++)
                {
                    if (trigger == triggers[i])
                    {
                        hasTrigger = true;
                        break;
                    }
                }

                if (!hasTrigger)
                {
                    return false;
                }
            }

            return true;
        }
        
        public GraphoSerializableID GetSerializableID()
        {
            return GraphoSerializableID.PlayerProgress;
        }

        /// <summary>
        /// Returns the raw bytes stored under playerPicture, or null when absent.
        /// </summary>
        public byte[] GetOldPictureData()
        {
            object data;
            progressData.TryGetValue(ProgressID.playerPicture, out data);
            return (byte[]) data;
        }

        /// <summary>
        /// The first read with no stored case copies the game-wide default into progress, which
        /// raises Changed; later reads return the stored value even if the game default changes.
        /// </summary>
        internal ItemCase GetLetterCase()
        {
            ItemCase letterCase = GetSetting(ProgressID.letterCase, ItemCase.Undefined);
            if (letterCase == ItemCase.Undefined)
            {
                letterCase = game.GameSettings.LetterCase;
                SetSetting(ProgressID.letterCase, letterCase);
            }
            return letterCase;
        }

        /// <summary>
        /// Same lazy default as GetLetterCase, using the first available reading level; when no
        /// list is available the result stays Undefined and nothing is stored.
        /// </summary>
        internal ReadingLevelSetting GetReadingLevelSetting()
        {
            ReadingLevelSetting setting = GetSetting(ProgressID.readingLevelSetting, ReadingLevelSetting.Undefined);
            if (setting == ReadingLevelSetting.Undefined &&
                game.GameSettings.ReadingLevelSettingsAvailable != null)
            {
                setting = game.GameSettings.ReadingLevelSettingsAvailable[0];
                SetSetting(ProgressID.readingLevelSetting, setting);
            }
            return setting;
        }

        /// <summary>
        /// False when the setting is missing or not a List&lt;T&gt;; matching uses the list's
        /// default equality for T.
        /// </summary>
        internal bool ListContains<T>(ProgressID progressID, T value)
        {
            List<T> list = null;
            list = GetSetting(progressID, list);
            if (list == null)
            {
                return false;
            }

            return list.Contains(value);
        }
        /// <summary>
        /// Adds a new value to a list. Creates a new list if it can't be recovered
        /// </summary>
        /// <param name="progressID"></param>
        /// <param name="value"></param>
        /// <param name="unique">Don't add if already exists</param>
        /// <typeparam name="T">Any serializable type</typeparam>
        internal void AddToList<T>(ProgressID progressID, T value, bool unique = false)
        {
            
            // Because SetSetting always raises Changed for a list, every added value is recorded
            // even though the list is the same stored instance. A stored value of another type
            // makes GetSetting return null, so it is replaced by a new one-element list.
            List<T> list = null;
            list = GetSetting(progressID, list);
            if (list == null)
            {
                list = new List<T>();
            }
            else if (unique && list.Contains(value))
            {
                return;
            }
            
            list.Add(value);
            
            SetSetting(progressID, list);
        }

        /// <summary>
        /// Appends all values, duplicates included; an empty input still stores the list and raises
        /// Changed.
        /// </summary>
        internal void AddRangeToList<T>(ProgressID progressID, IList<T> values)
        {
            List<T> list = null;
            list = GetSetting(progressID, list);
            if (list == null)
            {
                list = new List<T>();
            }

            list.AddRange(values);
            
            SetSetting(progressID, list);
        }
    }
    
    /// <summary>
    /// Keys are equal exactly when their numeric values match, and that number is also the hash
    /// code.
    /// </summary>
    public struct ProgressIDComparer : IEqualityComparer<ProgressID> 
    {
        public bool Equals(ProgressID x, ProgressID y)
        {
            return x == y;
        }
        
        public int GetHashCode(ProgressID obj)
        {
            return (int)obj;
        }
    }
}
