/*
 * Returns the current UTC time, converted by the UnixTimeStampMilliSeconds extension.
 */
using System;

namespace QuateVia.game.Logging
{
    public static class TimeStampHelper
    {
        public static long ReturnCurrentTimeStamp()
        {
            return DateTime.UtcNow.UnixTimeStampMilliSeconds();
        }
    }
}
