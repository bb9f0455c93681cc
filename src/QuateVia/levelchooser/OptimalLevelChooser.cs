/*
 * Chooses the next level through DefaultLevelChooser after scoring the player's recent play.
 * CalculatePerformance averages the correct percentage of the latest logs. At 80 or more the base
 * result is returned as it is; otherwise the base pick is made again and a further deep copy of it
 * is returned.
 */
using System;
using System.Collections.Generic;
using QuateVia.ingame;
using QuateVia.levels;
using QuateVia.levelchooser;
using QuateVia.player;
using QuateVia.Protobuf.Logging;
using UnityEngine;

namespace QuateVia.levelchooser
{
    public class OptimalLevelChooser : DefaultLevelChooser
    {
        public OptimalLevelChooser() : base() { }

        protected override GameLevel GetNextPlayLevel(GameLevels levels)
        {
            GameLevel result = null;
            List<ProtoMiniLog> recentLogs = PlayerHandler.CurrentPlayer.MiniLogs.miniLogs;

            float performance = CalculatePerformance(recentLogs, 10, 15);

            if (performance >= 80)
            {
                result = base.GetNextPlayLevel(levels);
                if (result != null)
                    return result;
            }

            result = base.GetNextPlayLevel(levels);
            if (result != null)
                return result.DeepCopy();

            return null;
        }

        private float CalculatePerformance(List<ProtoMiniLog> miniLogs, int maxLevels, float maxBreakMinutes)
        {
            float total = 0;
            int divider = 0;

            long nextTime = DateTimeExtensions.UnixTimeStampMilliSeconds(DateTime.UtcNow);
            // Walks from the newest log back over at most maxLevels logs. It stops at the first
            // gap longer than maxBreakMinutes, measured from now for the newest log and then
            // between start times. Logs with 8 of 10 and 6 of 10 correct average to 70, and if no
            // log qualifies the score is 100.
            for (int i = miniLogs.Count - 1; i >= miniLogs.Count - maxLevels && i >= 0; i--)
            {
                ProtoMiniLog log = miniLogs[i];

                TimeSpan span = new TimeSpan((nextTime - log.startDate) * TimeSpan.TicksPerMillisecond);
                if (span.TotalMinutes > maxBreakMinutes)
                    break;

                nextTime = log.startDate;

                float ratio = 100f*log.GetCorrectTrialCount()/log.trials.Count;
                total += ratio;
                divider++;
            }

            if(divider>0)
                total /= divider;
            else 
                total = 100;
            return total;
        }
    }
}
