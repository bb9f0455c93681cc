/*
 * Tracks a player's loading: None before a load, then Loading, then Loaded or FailedFromServer.
 */
namespace QuateVia.playerselector
{
    public enum LoadingStatus
    {
        None,
        Loading,
        Loaded,
        FailedFromServer
    }
}
