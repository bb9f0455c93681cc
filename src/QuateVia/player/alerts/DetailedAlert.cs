   /*
    * Alert that adds an extra text line under the localized alert text and stores it after the
    * base alert fields.
    */
   using System.IO;

namespace QuateVia.player.alerts
{
    public class DetailedAlert : Alert
    {
        public DetailedAlert()
        {
        }

        public string AdditionalInfo { get; set; }

        override public PlayerAlertType GetAlertType()
        {
            return PlayerAlertType.DetailedAlert;
        }

        override public string GetAlertText(string localizedAlert)
        {
            // The localized text comes first, then a newline, then AdditionalInfo.
            return string.Format("{0}\n{1}", localizedAlert, AdditionalInfo);
        }

        override internal void Serialize(BinaryWriter writer)
        {
            base.Serialize(writer);

            // BinaryWriter.Write(string) rejects null, so AdditionalInfo must be set before
            // saving.
            writer.Write(AdditionalInfo);
        }

        override internal void Deserialize(BinaryReader reader, int version)
        {
            base.Deserialize(reader, version);

            AdditionalInfo = reader.ReadString();
        }

    }
}
