using System;

namespace VelreBex.Helper
{
    public static class UnixTimestamp
    {
        /// <summary>
        /// Seconds since 1970-01-01 UTC of the given time; a local time is converted to UTC first.
        /// </summary>
        public static long Timestamp(DateTime dateTime)
        {
            return new DateTimeOffset(dateTime.ToUniversalTime()).ToUnixTimeSeconds();
        }
    }
}
