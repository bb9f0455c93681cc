using System;

public static class DateTimeExtensions
{
    static readonly DateTime UnixEpoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

    /// <summary>
    /// Milliseconds since 1970-01-01 UTC (local times are converted to UTC first).
    /// </summary>
    public static long UnixTimeStampMilliSeconds(this DateTime dateTime)
    {
        // Truncates toward zero, e.g. 1.9999 ms after the epoch gives 1.
        return (dateTime.ToUniversalTime().Ticks - UnixEpoch.Ticks) / TimeSpan.TicksPerMillisecond;
    }

    /// <summary>
    /// Seconds since 1970-01-01 UTC (local times are converted to UTC first).
    /// </summary>
    public static long UnixTimeStampSeconds(this DateTime dateTime)
    {
        return (dateTime.ToUniversalTime().Ticks - UnixEpoch.Ticks) / TimeSpan.TicksPerSecond;
    }

    /// <summary>
    /// Whether the time is not after 1970-01-01 UTC, e.g. an unset DateTime.MinValue.
    /// </summary>
    public static bool IsUnixZeroOrLess(this DateTime dateTime)
    {
        // Times under 1 ms after the epoch also count, because the division truncates them to 0.
        return dateTime.UnixTimeStampMilliSeconds() <= 0;
    }
}
