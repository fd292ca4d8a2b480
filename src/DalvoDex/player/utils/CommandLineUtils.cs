using System;
using DalvoDex.player.data;

namespace DalvoDex.player.utils
{
    public class CommandLineUtils
    {
        private const string type_new = "new";
        private const string type_favorite = "favorite";
        private const string type_group = "group";
        private const string type_direct = "direct";

        /// <summary>
        /// Args[1] is the TCP port, Args[2] the mode word, and the mode's values follow, e.g. "x
        /// 5000 favorite ID file". Missing items throw IndexOutOfRangeException, and a non-numeric
        /// port throws FormatException.
        /// </summary>
        public static CommandLineInfo analyzeMediaPlayer(String[] Args)
        {
            CommandLineInfo commandLineInfo = new CommandLineInfo();

            commandLineInfo.tcpPort = int.Parse(Args[1]);

            if (type_new.Equals(Args[2]))
            {
                commandLineInfo.playerMode = PlayerMode.newfile;
                commandLineInfo.fileName = Args[3];
            }
            else if (type_favorite.Equals(Args[2]))
            {
                commandLineInfo.playerMode = PlayerMode.favorite;
                commandLineInfo.favoriteId = Args[3];
                commandLineInfo.fileName = Args[4];
            }
            else if (type_group.Equals(Args[2]))
            {
                commandLineInfo.playerMode = PlayerMode.group;
                commandLineInfo.groupId = Args[3];
                commandLineInfo.fileName = Args[4];
            }
            else if (type_direct.Equals(Args[2]))
            {
                commandLineInfo.playerMode = PlayerMode.directplay;
                commandLineInfo.url = Args[3];
            }
            else
            {
                // Thrown for any mode word other than the four constants; the comparison is
                // case-sensitive.
                throw new Exception("コマンドライン引数が不正です。");
            }

            return commandLineInfo;
        }
    }
}
