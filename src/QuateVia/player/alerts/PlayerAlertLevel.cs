/*
 * Alert severities in rising order, from Normal (0) to HighAlert (2).
 */
namespace QuateVia.player.alerts
{
    public enum PlayerAlertLevel
    {
        Normal,
        MediumAlert,
        HighAlert,
    }
}
