/*
 * Converts millisecond counts into display text and rounded seconds; the constants are built by
 * chained multiplication from one minute.
 */
namespace QuateVia.ValtaNix
{
    /// <summary>
    /// Unified time unit method
    /// class for easy conversions
    /// </summary>
    public class TimeUnits
    {
        // Constants
        public const long ONE_MINUTE_MS     = 60 * 1000;
        public const long ONE_HOUR_MS       = 60 * ONE_MINUTE_MS;
        public const long ONE_DAY_MS        = 24 * ONE_HOUR_MS;
        public const long ONE_WEEK_MS       = 7 * ONE_DAY_MS;

        /// <summary>
        /// Example: 90 000 ms - 1m 30(.00) s
        /// </summary>
        public static string MSToMinSecStr(long ms)
        {
            int minutes = (int)((ms / 1000) / 60);
            // Seconds left over after whole minutes: 90000 ms leaves 30000, which gives 30.00 and
            // "1m 30.00s".
            float sec = ms % ONE_MINUTE_MS / 1000.0f;
            return string.Format("{0}m {1:0.00}s", minutes, sec);
        }

        public static float MSToSec(long ms)
        {
            // Scales to seconds and rounds to one decimal, with halves going away from zero: 1340
            // ms gives 1.3.
            return (float)(System.Math.Round(ms * 0.001f, 1, System.MidpointRounding.AwayFromZero));
        }
    }
}
