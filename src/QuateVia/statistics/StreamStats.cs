using System;
using System.Collections.Generic;
using QuateVia.levels;
using QuateVia.player;
using QuateVia.Protobuf.Player;
using TMPro;
using UnityEngine;

namespace QuateVia.statistics
{
    /// <summary>
    /// The statistics view of a level stream: one row per level with the times the current player has tried
    /// and passed it, the best result and when it was last played (level results are stamped in unix milliseconds).
    /// </summary>
    public class StreamStats : MonoBehaviour
    {
        private const string dateFormat = "dd.MM.yyyy";

        public TextMeshProUGUI streamNameText;
        public RectTransform rowsHolder;
        public TextMeshProUGUI rowPrefab;

        public void SetStream(GameLevelStream stream)
        {
            streamNameText.text = stream.streamName;

            // Destroy takes effect at the end of the frame, so the old rows are still children
            // during this call.
            for (int i = rowsHolder.childCount - 1; i >= 0; --i)
            {
                Destroy(rowsHolder.GetChild(i).gameObject);
            }

            var playedLevels = PlayerHandler.CurrentPlayer.playedLevels;
            for (int i = 0; i < stream.streamLevels.Count; ++i)
            {
                GameLevel level = stream.streamLevels[i];
                string levelName = level.FullName;

                ProtoPlayedLevelResult bestResult = playedLevels.GetBestResult(levelName);
                // Percentage is a fraction: 0.853 shows as 85%.
                string best = bestResult != null ? Mathf.RoundToInt(bestResult.Percentage * 100f) + "%" : "-";

                List<ProtoPlayedLevelResult> results = playedLevels.GetLevelResults(levelName);
                // The last result in the list is taken as the latest. It is shown in local time as
                // day.month.year.
                string lastPlayed = results != null && results.Count > 0 ? DateTimeOffset.FromUnixTimeMilliseconds(results[results.Count - 1].timeStamp).LocalDateTime.ToString(dateFormat) : "-";

                TextMeshProUGUI row = Instantiate(rowPrefab);
                row.transform.SetParent(rowsHolder, false);
                // Example row: "3. Name   x5 (2)   85%   -" gives tries, passes in brackets, best
                // result and last played.
                row.text = string.Format("{0}. {1}   x{2} ({3})   {4}   {5}", i + 1, level.LevelName,
                    playedLevels.GetTimesTried(levelName), playedLevels.GetTimesPassed(levelName), best, lastPlayed);
            }
        }
    }
}
