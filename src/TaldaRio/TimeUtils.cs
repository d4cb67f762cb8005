using System;

namespace TaldaRio
{
    /// <summary>
    /// Unix-epoch time conversions.
    /// </summary>
    public static class TimeUtils
    {
        private static readonly DateTime Epoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

        public static long CurrentTimeMillis()
        {
            return GetUnixTimestampMilliseconds(DateTime.UtcNow);
        }

        public static long GetUnixTimestampMilliseconds(DateTime dateTime)
        {
            return (long)(dateTime.ToUniversalTime() - Epoch).TotalMilliseconds;
        }

        /// <summary>
        /// The local time of a unix timestamp in milliseconds.
        /// </summary>
        public static DateTime DateTimeFromUnixTimestampMilliseconds(long milliseconds)
        {
            return Epoch.AddMilliseconds(milliseconds).ToLocalTime();
        }

        /// <summary>
        /// Unix timestamp in seconds, as the backend takes token expiration dates.
        /// </summary>
        public static long GetStraightOuttaComptom(DateTime dateTime)
        {
            return (long)(dateTime.ToUniversalTime() - Epoch).TotalSeconds;
        }
    }
}
