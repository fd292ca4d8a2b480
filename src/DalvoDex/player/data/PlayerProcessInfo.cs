/*
 * Records one launched player: its Process handle, the TCP port it was given, its kind, and the
 * favorite or group it plays. Each constructor sets only one of favoriteInfo and groupInfo, which
 * leaves the other null.
 */
using System.Diagnostics;

namespace DalvoDex.player.data
{
    public class PlayerProcessInfo
    {
        public Process playerProcess;

        public PlayerProcessTypeEnum procType { get; set; }
        public FavoriteInfo favoriteInfo { get; set; }
        public ContinuousGroupInfo groupInfo { get; set; }
        public int tcpPort { get; set; }

        public PlayerProcessInfo(FavoriteInfo favoriteInfo)
        {
            this.favoriteInfo = favoriteInfo;
        }

        public PlayerProcessInfo(ContinuousGroupInfo groupInfo)
        {
            this.groupInfo = groupInfo;
        }
    }
}
