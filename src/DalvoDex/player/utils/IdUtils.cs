using System;

namespace DalvoDex.player.utils
{
    public class IdUtils
    {
        public static int favorite_number = 0;
        public static int group_number = 0;

        private static string prefix_favorite = "TCF";
        private static string prefix_group = "TCG";

        /// <summary>
        /// The id is "TCF" + Unix seconds + the counter as at least five digits, e.g. seconds S and
        /// counter 3 give "TCF" + S + "00003". The counter is shared by the whole process.
        /// </summary>
        public static string makeFavoriteId()
        {
            favorite_number++;

            long unixtime = DateTimeUtils.getUnixTime(DateTime.Now);

            string favoriteId = prefix_favorite + unixtime.ToString() + favorite_number.ToString("d5");

            return favoriteId;
        }

        /// <summary>
        /// Same layout as makeFavoriteId, with prefix "TCG" and its own counter.
        /// </summary>
        public static string makeGroupId()
        {
            group_number++;

            long unixtime = DateTimeUtils.getUnixTime(DateTime.Now);

            string groupId = prefix_group + unixtime.ToString() + group_number.ToString("d5");

            return groupId;
        }
    }
}
