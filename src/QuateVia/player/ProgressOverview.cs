/*
 * Keeps a small per-player summary in a single protobuf message: a timestamp, totals, a stats
 * version, an optional picture and two open string-keyed maps. Properties read and write the
 * message fields directly; Serialize and Deserialize convert the whole message, and SaveToDisk and
 * LoadFromDisk pair those with a per-player file. The varying-data map stores typed values as byte
 * arrays, with ints, floats and longs kept little-endian and bools as one byte, so a value must be
 * read back with the getter that matches the setter that wrote it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using QuateVia.files;
using QuateVia.ValtaNix;
using QuateVia.ValtaNix.serialization;
using QuateVia.Protobuf.Player;
using ProtoBuf;

using UnityEngine;

namespace QuateVia.player
{
    /// <summary>
    /// Player specific progress data that is easily readable at a glance
    /// without any need to load too much data, 
    /// </summary>
    public class ProgressOverview : IGraphoSerializable
    {
        public const string OVERVIEW_FILE_NAME = "overview.proto";
        internal const string KEY_IMMIGRANT_CONTENT_LANGUAGE = "immigrantContentLang";

        private ProtoProgressOverview protoData = new ProtoProgressOverview();

        public DateTime timeStamp
        {
            get
            {
                // Stored as DateTime ticks; the returned value has Kind Unspecified.
                return new DateTime(protoData.timeStamp);
            }
            set { protoData.timeStamp = value.Ticks; }
        }
        
        public float totalCorrectPercentage
        {
            get { return protoData.totalCorrectPercentage; }
            set { protoData.totalCorrectPercentage = value; }
        }

        public long totalPlayTime
        {
            get { return protoData.totalPlayTime; }
            set { protoData.totalPlayTime = value; }
        }

        public long totalLevelTime
        {
            get { return protoData.totalLevelTime; }
            set { protoData.totalLevelTime = value; }
        }

        public int PlayerStatsVersion
        {
            get { return protoData.playerStatsDataVersion; }
            set { protoData.playerStatsDataVersion = value; }
        }

        public bool hasPicture
        {
            // True only for a non-null, non-empty byte array.
            get { return protoData.playerPicture != null && protoData.playerPicture.Length > 0; }
        }

        public byte[] pictureData
        {
            get
            {
                return protoData.playerPicture;
            }
            set { protoData.playerPicture = value; }
        }

        public Texture2D picture
        {
            get
            {
                if (protoData.playerPicture != null && protoData.playerPicture.Length > 0)
                {
                    try
                    {
                        // The 2×2 size is a placeholder, since Texture2D.LoadImage resizes the
                        // texture to the decoded image. A new texture is built on every read, and
                        // data that does not decode gives null.
                        var pic = new Texture2D(2, 2);
                        if (pic.LoadImage(protoData.playerPicture))
                        {
                            return pic;
                        }
                    }
                    catch (Exception e)
                    {
                        Debug.LogException(e);
                    }
                }
                return null;
            }
            set
            {
                // Only clearing is accepted: null removes the stored picture bytes and any texture
                // throws; pictureData is the way to set bytes.
                if (value != null)
                {
                    throw new Exception("This is deprecated");
                }
                protoData.playerPicture = null;
            }
        }
        
        public void Deserialize(byte[] bytes)
        {
            // Empty input or a decode failure resets to an empty message rather than keeping the
            // previous data.
            if (bytes != null && bytes.Length > 0)
            {
                try
                {
                    lock (protoData)
                    {
                        protoData = ProtoSerializer.DeserializeProtoObject<ProtoProgressOverview>(bytes);
                    }
                    return;
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                }
            }
            protoData = new ProtoProgressOverview();
        }

        public GraphoSerializableID GetSerializableID()
        {
            return GraphoSerializableID.PlayerProgressOverview;
        }

        public byte[] Serialize()
        {
            if (protoData != null)
            {
                lock (protoData)
                {
                    return ProtoSerializer.SerializeProtoObject(protoData);
                }
            }
            return null;
        }

        public void SaveToDisk(long playerID)
        {
            FileInfo file = DataStorage.Instance.GetPlayerGameFile(playerID, OVERVIEW_FILE_NAME);
            byte[] data = Serialize();
            // An empty serialization deletes the existing file instead of writing a zero-length
            // one.
            if (data != null && data.Length > 0)
            {
                FileOperations.WriteBinaryFileAuto(data, file);
            }
            else if (file.Exists)
            {
                file.Delete();
            }
        }
        
        public void LoadFromDisk(long playerID)
        {
            FileInfo file = DataStorage.Instance.GetPlayerGameFile(playerID, OVERVIEW_FILE_NAME);
            // A missing or empty file leaves the current data as it is; it does not reset it.
            if (file != null && file.Exists && file.Length > 0)
            {
                byte[] data = FileOperations.ReadBinaryFileBytesAuto(file);
                if (data != null && data.Length > 0)
                {
                    Deserialize(data);
                }
            }
        }

        public string GetString(string key, string defaultValue = null)
        {
            // Returns defaultValue both for a missing key and when the map was never created.
            if (protoData.stringsMap != null && protoData.stringsMap.ContainsKey(key))
            {
                return protoData.stringsMap[key];
            }
            return defaultValue;
        }

        public void SetString(string key, string value)
        {
            // Created on first use, so a fresh message without strings costs nothing until a value
            // is set.
            if (protoData.stringsMap == null)
            {
                protoData.stringsMap = new Dictionary<string, string>();
            }
            protoData.stringsMap[key] = value;
        }

        public byte[] GetVaryingData(string key)
        {
            if (protoData.varyingData != null && protoData.varyingData.ContainsKey(key))
            {
                return protoData.varyingData[key];
            }
            return null;
        }

        public void SetVaryingData(string key, byte[] data)
        {
            if (protoData.varyingData == null)
            {
                protoData.varyingData = new Dictionary<string, byte[]>();
            }
            // The array is stored by reference, so changing it afterwards changes the stored
            // value.
            protoData.varyingData[key] = data;
        }

        /// <summary>
        /// Reads the first four bytes as a little-endian int; for example, {1, 0, 0, 0} gives 1.
        /// </summary>
        public int GetVaryingInt(string key, int defaultValue = 0)
        {
            byte[] data = GetVaryingData(key);
            if (data == null || data.Length <= 0)
            {
                return defaultValue;
            }
            if (!BitConverter.IsLittleEndian)
            {
                Array.Reverse(data); // convert to little endian
            }
            return BitConverter.ToInt32(data, 0);
        }

        public float GetVaryingFloat(string key, float defaultValue = 0)
        {
            byte[] data = GetVaryingData(key);
            if (data == null || data.Length <= 0)
            {
                return defaultValue;
            }
            if (!BitConverter.IsLittleEndian)
            {
                Array.Reverse(data); // convert to little endian
            }
            return BitConverter.ToSingle(data, 0);
        }
        
        public long GetVaryingLong(string key, long defaultValue = 0)
        {
            byte[] data = GetVaryingData(key);
            if (data == null || data.Length <= 0)
            {
                return defaultValue;
            }
            if (!BitConverter.IsLittleEndian)
            {
                Array.Reverse(data); // convert to little endian
            }
            return BitConverter.ToInt64(data, 0);
        }

        public bool GetVaryingBool(string key, bool defaultValue = false)
        {
            byte[] data = GetVaryingData(key);
            if (data == null || data.Length <= 0)
            {
                return defaultValue;
            }
            // Any non-zero first byte counts as true; a missing value or empty array returns
            // defaultValue.
            return (data[0] != 0);
        }

        public void SetVaryingInt(string key, int value)
        {
            byte[] bytes = BitConverter.GetBytes(value);
            SetLittleEndianBytes(key, bytes);
        }
        
        public void SetVaryingFloat(string key, float value)
        {
            byte[] bytes = BitConverter.GetBytes(value);
            SetLittleEndianBytes(key, bytes);
        }

        public void SetVaryingLong(string key, long value)
        {
            byte[] bytes = BitConverter.GetBytes(value);
            SetLittleEndianBytes(key, bytes);
        }
        
        public void SetVaryingBool(string key, bool value)
        {
            // A single byte needs no byte-order handling, so it goes straight to SetVaryingData.
            byte[] bytes = new[] {(byte) (value ? 1 : 0)};
            SetVaryingData(key, bytes);
        }

        /// <summary>
        /// BitConverter uses machine byte order, so bytes are reversed on big-endian hardware to
        /// keep the stored format little-endian; the getters undo this when reading.
        /// </summary>
        private void SetLittleEndianBytes(string key, byte[] bytes)
        {
            if (!BitConverter.IsLittleEndian)
            {
                Array.Reverse(bytes); // convert to little endian
            }
            SetVaryingData(key, bytes);
        }
    }
}
