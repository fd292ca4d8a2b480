using System;
using System.IO;

namespace DalvoDex.player.utils
{
    public class FileUtils
    {
        private const string tmp_favor = "tctmp";

        /// <summary>
        /// Returns a path under the player's tmp folder, made distinct by the current tick count.
        /// The folder is created if needed; the file itself is not.
        /// </summary>
        public static String createTmpFile()
        {
            string path = DalvoDexUtils.getTCPlayerPath() + "\\tmp";

            if (!Directory.Exists(path))
            {
                Directory.CreateDirectory(path);
            }

            String file = path + "\\" + tmp_favor + DateTime.Now.Ticks + ".tmp";

            return file;
        }
    }
}
