using UnityEngine;
using QuateVia.Analysis;
using QuateVia.levels;
namespace QuateVia.levelselector.stars
{
    /**
     * Component for the stats button in Stars LS.
     */
    public class StreamStatsButton : MonoBehaviour
    {
        /// <summary>
        /// SetStream assigns this only for unlocked streams. Locked streams hide the button.
        /// </summary>
        public GameLevelStream stream;
        public void ShowStreamStats()
        {
            GameModule.FindModule<StarsLevelSelector>().ShowStreamStats(stream);
        }
    }
}
