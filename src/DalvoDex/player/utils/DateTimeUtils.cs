using System;

namespace DalvoDex.player.utils
{
    public class DateTimeUtils
    {
        /// <summary>
        /// The epoch has no Kind. Inputs are converted to UTC before subtracting, so the result
        /// counts UTC seconds.
        /// </summary>
        private static DateTime UNIX_EPOCH = new DateTime(1970, 1, 1, 0, 0, 0, 0);

        public static long getUnixTime(DateTime dateTime)
        {
            dateTime = dateTime.ToUniversalTime();

            // Fractions of a second are truncated.
            return (long)(dateTime - UNIX_EPOCH).TotalSeconds;
        }

        public static DateTime getUnixTime(long unixTime)
        {
            return UNIX_EPOCH.AddSeconds(unixTime).ToLocalTime();
        }
    }
}
