/*
 * Holds a player's alerts by name and stores them as a versioned binary blob in the player's
 * progress data under the "alerts" key. Alert producers set or remove entries by name, and
 * SerializeTo and DeserializeFrom move the whole set in and out of the progress overview. The
 * binary form is a version byte and a 16-bit count, then for each alert its name, a type byte and
 * the alert's own fields. On load, the type byte selects which class to rebuild.
 */
using QuateVia.ValtaNix.serialization;
using System.Collections.Generic;
using System.IO;
using System.Text;
using UnityEngine;

namespace QuateVia.player.alerts
{
    public class PlayerAlerts : IGraphoSerializable
    {
        /// <summary>
        /// Written as the first byte; data with a higher version only raises a warning on load.
        /// </summary>
        private const int ALERTS_BINARY_VERSION = 1;

        private const string KEY_ALERTS = "alerts";

        public const string ALERT_LOCALIZATION_PREFIX = "playerManager_alert_";

        private Dictionary<string, Alert> alerts;

        public PlayerAlerts()
        {
            alerts = new Dictionary<string, Alert>();
        }

        public bool HasAlerts
        {
            get
            {
                return alerts.Count > 0;
            }
        }

        public int AlertCount
        {
            get
            {
                return alerts.Count;
            }
        }

        public PlayerAlertLevel GetHighestAlertLevel()
        {
            // Starts at Normal and relies on the enum's numeric order; with no alerts, or only
            // null values, the result is Normal.
            var highest = PlayerAlertLevel.Normal;

            foreach (var alert in alerts)
            {
                if (alert.Value != null)
                {
                    if (alert.Value.AlertLevel > highest)
                    {
                        highest = alert.Value.AlertLevel;
                    }
                }
            }

            return highest;
        }

        public List<KeyValuePair<string, Alert>> GetAlertsAsList()
        {
            var list = new List<KeyValuePair<string, Alert>>(alerts.Count);
            foreach (var alert in alerts)
            {
                list.Add(alert);
            }
            return list;
        }

        public Alert GetAlert(string name)
        {
            Alert alert = null;
            if (alerts.TryGetValue(name, out alert))
            {
                return alert;
            }
            return null;
        }

        public bool HasAlert(string name)
        {
            return alerts.ContainsKey(name);
        }

        public void SetAlert(string name, Alert alert)
        {
            // Passing null removes the entry, so this method never stores a null value.
            if (alert == null)
            {
                alerts.Remove(name);
            }
            else
            {
                alerts[name] = alert;
            }
        }

        public void RemoveAlert(string name)
        {
            alerts.Remove(name);
        }

        public void SerializeTo(ProgressOverview progress)
        {
            var data = GraphoSerializer.Serialize(this);
            progress.SetVaryingData(KEY_ALERTS, data);
        }

        public static PlayerAlerts DeserializeFrom(ProgressOverview progress)
        {
            // With no stored data, a new empty set is returned.
            byte[] data = progress.GetVaryingData(KEY_ALERTS);
            if (data != null)
            {
                return GraphoSerializer.Deserialize<PlayerAlerts>(data);
            }
            return new PlayerAlerts();
        }

        public GraphoSerializableID GetSerializableID()
        {
            return GraphoSerializableID.PlayerAlerts;
        }

        public byte[] Serialize()
        {
            using (var stream = new MemoryStream())
            {
                using (var writer = new BinaryWriter(stream, Encoding.UTF8))
                {
                    writer.Write((byte)ALERTS_BINARY_VERSION);

                    //Count the amount of actual alert values
                    int count = 0;
                    // The count is written before the entries, so null values are left out of it
                    // to keep it equal to the number of entries written.
                    foreach (var alert in alerts)
                    {
                        if (alert.Value != null)
                        {
                            count++;
                        }
                    }
                    writer.Write((ushort)count);

                    foreach (var alert in alerts)
                    {
                        if (alert.Value == null)
                        {
                            continue;
                        }
                        writer.Write(alert.Key);
                        // The type byte comes before the alert fields so the reader can construct
                        // the right class before reading them.
                        writer.Write((byte)alert.Value.GetAlertType());
                        alert.Value.Serialize(writer);
                    }
                }

                return stream.ToArray();
            }
        }

        public void Deserialize(byte[] bytes)
        {
            // Loaded entries replace the current ones rather than merging with them.
            alerts.Clear();

            using (var stream = new MemoryStream(bytes))
            {
                using (var reader = new BinaryReader(stream, Encoding.UTF8))
                {
                    int version = reader.ReadByte();

                    // A newer version only logs a warning, and reading continues with the current
                    // format.
                    if (ALERTS_BINARY_VERSION < version)
                    {
                        Debug.LogWarning("PlayerAlert data version " + version + " is newer than code version " + ALERTS_BINARY_VERSION);
                    }

                    int count = reader.ReadUInt16();

                    for (int i = 0; i < count; i++)
                    {
                        string name = reader.ReadString();

                        var type = (PlayerAlertType)reader.ReadByte();
                        Alert alert = ConstructAlertForType(type);
                        // The stored version is passed on to each alert's Deserialize.
                        alert.Deserialize(reader, version);

                        // A repeated name keeps the last entry read.
                        alerts[name] = alert;
                    }
                }
            }
        }

        private Alert ConstructAlertForType(PlayerAlertType type)
        {
            switch (type)
            {
                case PlayerAlertType.SimpleAlert:
                    return new Alert();
                case PlayerAlertType.DetailedAlert:
                    return new DetailedAlert();
                default:
                    // Unknown types log an error and produce null.
                    Debug.LogError("Unsupported player alert type: " + type);
                    return null;
            }
        }

    }

}
