/*
 * Converts between DateTime and seconds since 1970: getUnixTime measures from UTC midnight, while
 * getUnixDateTime counts from a fixed 09:00 base.
 */
using System;

namespace DalvoDex.overlay.NicoLiveAPI
{
	public class NicoLiveUtils
	{
		private static DateTime UNIX_EPOCH = new DateTime(1970, 1, 1, 0, 0, 0, 0);

		public static long getUnixTime(DateTime dateTime)
		{
			dateTime = dateTime.ToUniversalTime();
			return (long)(dateTime - UNIX_EPOCH).TotalSeconds;
		}

		public static DateTime getUnixDateTime(long lvalue)
		{
			DateTime dt = new DateTime(1970, 1, 1, 9, 0, 0);

			dt = dt.AddSeconds(lvalue);
			return dt;
		}
	}
}
