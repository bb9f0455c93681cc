/*
 * Separates simple alerts from detailed alerts; SimpleAlert is the zero default.
 */
namespace QuateVia.player.alerts
{
    public enum PlayerAlertType
    {
        SimpleAlert,
        DetailedAlert,
    }
}
