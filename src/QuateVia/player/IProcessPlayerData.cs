using QuateVia.Protobuf.Logging;

namespace QuateVia.player
{
    /// <summary>
    /// Per player the call order is Begin, each trial in turn, then End.
    /// </summary>
    public interface IProcessPlayerData
    {
        /// <summary>
        /// Called before the first OnPlayerDataProcessTrial call
        /// </summary>
        /// <param name="player"></param>
        void OnPlayerDataProcessBegin(Player player);

        /// <summary>
        /// Called for every logged trial event from oldest to newest
        /// </summary>
        /// <param name="player"></param>
        /// <param name="trial"></param>
        /// <returns>False if logged trial event is invalid and should be removed from log event list</returns>
        bool OnPlayerDataProcessTrial(Player player, ProtoMiniLogTrial trial);
        
        /// <summary>
        /// Called when all of the logged trial events have been processed.
        /// </summary>
        /// <param name="player"></param>
        void OnPlayerDataProcessEnd(Player player);
    }
}
