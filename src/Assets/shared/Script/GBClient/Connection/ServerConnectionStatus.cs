/*
 * Three-state connection status value: online, offline or unknown.
 */
namespace Assets.shared.Script.GBClient.Connection
{
    public enum ServerConnectionStatus
    {
        ONLINE, OFFLINE, UNKNOWN
    }
}
