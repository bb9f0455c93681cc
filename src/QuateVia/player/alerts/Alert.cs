/*
 * Base player alert with a level and a creation time; subclasses report their own type and text
 * and extend the binary form by writing after the base fields.
 */
using System;
using System.IO;

namespace QuateVia.player.alerts
{

    public class Alert
    {
        public Alert() {
            AlertLevel = PlayerAlertLevel.MediumAlert;
            // Local time; ToBinary below keeps its Kind across saves.
            Timestamp = DateTime.Now;
        }

        public PlayerAlertLevel AlertLevel { get; set; }

        public DateTime Timestamp { get; set; }

        virtual public PlayerAlertType GetAlertType()
        {
            return PlayerAlertType.SimpleAlert;
        }

        virtual public string GetAlertText(string localizedAlert)
        {
            return localizedAlert;
        }

        virtual internal void Serialize(BinaryWriter writer)
        {
            // Level is written as one byte and then the timestamp as an Int64; Deserialize reads
            // them in the same order.
            writer.Write((byte)AlertLevel);
            writer.Write(Timestamp.ToBinary());
        }

        virtual internal void Deserialize(BinaryReader reader, int version)
        {
            AlertLevel = (PlayerAlertLevel)reader.ReadByte();
            Timestamp = DateTime.FromBinary(reader.ReadInt64());
        }
    }

}
