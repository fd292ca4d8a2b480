/*
 * Keeps the main window and player layout, the volume, two TCP ports and the movie and comment
 * directories, starting from built-in defaults. It loads and saves these as TCPlayer.ini in the
 * application's startup directory. Loading reads each key with its default as fallback and pulls
 * the volume and ports back into range. It then lets the owned GraphViewIniInfo and RegExpIniInfo
 * read their own sections of the same file. Saving goes through SaveFileUtils.saveToFile with
 * FileSave, which writes the same keys and then delegates to the two nested objects.
 */
using System.Text;
using System.IO;
using DalvoDex.player.utils;

namespace DalvoDex.player.data
{
    /// <summary>
    /// Iniファイル操作クラス
    /// </summary>
    public class IniFileInfo
    {
        /// <summary>
        /// This is a file name only; both load and save join it to the startup directory with a
        /// backslash.
        /// </summary>
        private const string iniFileName = "TCPlayer.ini";
        /// <summary>
        /// Main form defaults. The player window defaults below use the same numbers, but they have
        /// their own constants and are stored in the location section rather than main.
        /// </summary>
        private const int default_main_left = 0;
        private const int default_main_top = 0;
        private const int default_main_width = 800;
        private const int default_main_height = 600;

        private const int default_left = 0;
        private const int default_top = 0;
        private const int default_width = 800;
        private const int default_height = 600;
        private const int default_rightWidth = 250;
        private const int default_playTimeWidth = 50;
        private const int default_commentWidth = 160;
        private const int default_commentDateWidth = 150;
        private const int default_volume = 50;
        private const int default_groupListWidth = 150;

        /// <summary>メインフォームLeft</summary>
        public int mainLeft { get; set; }

        /// <summary>メインフォームTop</summary>
        public int mainTop { get; set; }

        /// <summary>メインフォームWidth</summary>
        public int mainWidth { get; set; }

        /// <summary>メインフォームHeight</summary>
        public int mainHeight { get; set; }

        /// <summary>動画ディレクトリ</summary>
        public string movieDirectory { get; set; }

        /// <summary>コメントディレクトリ</summary>
        public string commentDirectory { get; set; }

        /// <summary>グラフビューini情報</summary>
        public GraphViewIniInfo graphViewIniInfo { get; set; }

        /// <summary>Web保存用正規表現</summary>
        public RegExpIniInfo regExpIniInfo { get; set; }

        /// <summary>プレーヤーの位置・サイズ等</summary>
        public PlayerInfo playerInfo { get; set; }

        /// <summary>メインフォームTCPポート</summary>
        public int mainTcpPort { get; set; }

        /// <summary>プレーヤーTCPポート</summary>
        public int playerTcpPort { get; set; }

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public IniFileInfo()
        {
            // playerInfo is created first because the lines below fill in its fields.
            playerInfo = new PlayerInfo();
            
            mainLeft = default_main_left;
            mainTop = default_main_top;
            mainWidth = default_main_width;
            mainHeight = default_main_height;

            playerInfo.left = default_left;
            playerInfo.top = default_top;
            playerInfo.width = default_width;
            playerInfo.height = default_height;
            playerInfo.rightWidth = default_rightWidth;
            playerInfo.playTimeWidth = default_playTimeWidth;
            playerInfo.commentWidth = default_commentWidth;
            playerInfo.commentDateWidth = default_commentDateWidth;
            playerInfo.volume = default_volume;
            playerInfo.groupListWidth = default_groupListWidth;
            // Ports start from the DalvoDexConstants values, and loadFromFile falls back to the
            // same values when the ini holds an out-of-range port.
            mainTcpPort = DalvoDexConstants.mainTcpPort;
            playerTcpPort = DalvoDexConstants.startTcpPort;

            // null directories mean none is configured, and FileSave then leaves those keys out of
            // the file.
            movieDirectory = null;
            commentDirectory = null;

            // The nested objects start with their own defaults, so they are usable even when no
            // ini file exists.
            graphViewIniInfo = new GraphViewIniInfo();
            regExpIniInfo = new RegExpIniInfo();
        }

        /// <summary>
        /// ファイルからiniファイル情報を読み込む
        /// </summary>
        public void loadFromFile()
        {
            // For example, a startup path of D:\app gives D:\app\TCPlayer.ini, the same path that
            // saveToFile targets.
            string fileName = DalvoDexUtils.getStartupPath() + "\\" + iniFileName;

            // Without an ini file nothing is read, and every property keeps its constructor
            // default. The nested objects are not asked to load either.
            if (!System.IO.File.Exists(fileName))
            {
                return;
            }

            // メインFormLeft
            this.mainLeft = WinApiUtils.GetPrivateProfileInt("main", "left", default_main_left, fileName);
            // メインFormTop
            this.mainTop = WinApiUtils.GetPrivateProfileInt("main", "top", default_main_top, fileName);
            // メインFormWidth
            this.mainWidth = WinApiUtils.GetPrivateProfileInt("main", "width", default_main_width, fileName);
            // メインFormHeight
            this.mainHeight = WinApiUtils.GetPrivateProfileInt("main", "height", default_main_height, fileName);

            // プレイヤーLeft位置
            playerInfo.left = WinApiUtils.GetPrivateProfileInt("location", "left", default_left, fileName);
            // プレイヤーTop位置
            playerInfo.top = WinApiUtils.GetPrivateProfileInt("location", "top", default_top, fileName);
            // プレイヤーWidth
            playerInfo.width = WinApiUtils.GetPrivateProfileInt("location", "width", default_width, fileName);
            // プレイヤーHeight
            playerInfo.height = WinApiUtils.GetPrivateProfileInt("location", "height", default_height, fileName);

            // コメント右側のWidth
            playerInfo.rightWidth = WinApiUtils.GetPrivateProfileInt("commentBox", "rightWidth", default_rightWidth, fileName);
            // 再生時刻Width
            playerInfo.playTimeWidth = WinApiUtils.GetPrivateProfileInt("commentBox", "playTimeWidth", default_playTimeWidth, fileName);
            // コメントWidth
            playerInfo.commentWidth = WinApiUtils.GetPrivateProfileInt("commentBox", "commentWidth", default_commentWidth, fileName);
            // コメント日付Width
            playerInfo.commentDateWidth = WinApiUtils.GetPrivateProfileInt("commentBox", "commentDateWidth", default_commentDateWidth, fileName);

            // グループリストWidth
            playerInfo.groupListWidth = WinApiUtils.GetPrivateProfileInt("group", "groupListWidth", default_groupListWidth, fileName);

            // ボリューム
            playerInfo.volume = WinApiUtils.GetPrivateProfileInt("mediaplayer", "volume", default_volume, fileName);
            // The volume is clamped into 0..100, so a stored 150 becomes 100 and a stored -5
            // becomes 0.
            if (playerInfo.volume < 0) playerInfo.volume = 0;
            if (playerInfo.volume > 100) playerInfo.volume = 100;

            // TCPポート (メイン)
            try
            {
                mainTcpPort = WinApiUtils.GetPrivateProfileInt("port", "main", DalvoDexConstants.mainTcpPort, fileName);
                // A port below 1000 or above 65535 is replaced by the default, so 80 and 70000
                // both give DalvoDexConstants.mainTcpPort. A missing key already returns that
                // default.
                if ((mainTcpPort < 1000) || (mainTcpPort > 65535)) mainTcpPort = DalvoDexConstants.mainTcpPort;
            }
            catch
            {
                // Any exception from the read also resets the port to the default instead of
                // aborting the rest of the load.
                mainTcpPort = DalvoDexConstants.mainTcpPort;
            }

            // TCPポート (プレーヤー)
            try
            {
                playerTcpPort = WinApiUtils.GetPrivateProfileInt("port", "player", DalvoDexConstants.startTcpPort, fileName);
                // The player port follows the same range rule, falling back to
                // DalvoDexConstants.startTcpPort.
                if ((playerTcpPort < 1000) || (playerTcpPort > 65535)) playerTcpPort = DalvoDexConstants.startTcpPort;
            }
            catch
            {
                playerTcpPort = DalvoDexConstants.startTcpPort;
            }

            // 動画ディレクトリ取得
            StringBuilder stringBuilder = new StringBuilder(1024);
            // With a null default, a missing or empty moviePath yields length 0, and
            // movieDirectory keeps whatever it held before.
            int len = (int)WinApiUtils.GetPrivateProfileString("initDirectory", "moviePath", null, stringBuilder, 1024, fileName);
            if (len > 0)
            {
                movieDirectory = stringBuilder.ToString();
            }

            // コメントディレクトリ取得
            stringBuilder.Clear();
            // The builder was cleared just before this read, so commentPath does not carry
            // leftover text from the movie path.
            len = (int)WinApiUtils.GetPrivateProfileString("initDirectory", "commentPath", null, stringBuilder, 1024, fileName);
            if (len > 0)
            {
                commentDirectory = stringBuilder.ToString();
            }

            // グラフビューiniファイル
            graphViewIniInfo.loadIniInfo(fileName);

            // 正規表現iniファイル
            regExpIniInfo.loadIniInfo(fileName);
        }

        /// <summary>
        /// ファイルへ保存
        /// </summary>
        public void saveToFile()
        {
            // The path is built the same way as in loadFromFile, so a save followed by a load uses
            // one file.
            string filePath = DalvoDexUtils.getStartupPath() + "\\" + iniFileName;
            string saveDialogTitle = "iniファイル";

            SaveFileUtils.saveToFile(saveDialogTitle, filePath, FileSave);
        }

        /// <summary>
        /// ファイルへ保存
        /// </summary>
        private void FileSave(string stFileName)
        {
            // メインFormLeft
            WinApiUtils.WritePrivateProfileString("main", "left", mainLeft.ToString(), stFileName);
            // メインFormTop
            WinApiUtils.WritePrivateProfileString("main", "top", mainTop.ToString(), stFileName);
            // メインFormWidth
            WinApiUtils.WritePrivateProfileString("main", "width", mainWidth.ToString(), stFileName);
            // メインFormHeight
            WinApiUtils.WritePrivateProfileString("main", "height", mainHeight.ToString(), stFileName);

            // プレイヤーLeft位置
            WinApiUtils.WritePrivateProfileString("location", "left", playerInfo.left.ToString(), stFileName);
            // プレイヤーTop位置
            WinApiUtils.WritePrivateProfileString("location", "top", playerInfo.top.ToString(), stFileName);
            // プレイヤーWidth
            WinApiUtils.WritePrivateProfileString("location", "width", playerInfo.width.ToString(), stFileName);
            // プレイヤーHeight
            WinApiUtils.WritePrivateProfileString("location", "height", playerInfo.height.ToString(), stFileName);

            // コメント右側のWidth
            WinApiUtils.WritePrivateProfileString("commentBox", "rightWidth", playerInfo.rightWidth.ToString(), stFileName);
            // 再生時刻Width
            WinApiUtils.WritePrivateProfileString("commentBox", "playTimeWidth", playerInfo.playTimeWidth.ToString(), stFileName);
            // コメントWidth
            WinApiUtils.WritePrivateProfileString("commentBox", "commentWidth", playerInfo.commentWidth.ToString(), stFileName);
            // コメント日付Width
            WinApiUtils.WritePrivateProfileString("commentBox", "commentDateWidth", playerInfo.commentDateWidth.ToString(), stFileName);

            // グループリストWidth
            WinApiUtils.WritePrivateProfileString("group", "groupListWidth", playerInfo.groupListWidth.ToString(), stFileName);

            // ボリューム
            WinApiUtils.WritePrivateProfileString("mediaplayer", "volume", playerInfo.volume.ToString(), stFileName);

            // ポート番号 (メイン)
            WinApiUtils.WritePrivateProfileString("port", "main", mainTcpPort.ToString(), stFileName);
            // ポート番号 (プレーヤー)
            WinApiUtils.WritePrivateProfileString("port", "player", playerTcpPort.ToString(), stFileName);

            // 動画ディレクトリ
            if(movieDirectory != null)
            {
                // Directories are written only when set, so a null leaves any existing entry in
                // the file as it is.
                WinApiUtils.WritePrivateProfileString("initDirectory", "moviePath", movieDirectory, stFileName);
            }

            // コメントディレクトリ
            if (commentDirectory != null)
            {
                WinApiUtils.WritePrivateProfileString("initDirectory", "commentPath", commentDirectory, stFileName);
            }

            // グラフビューiniファイル
            graphViewIniInfo.fileIniSave(stFileName);

            // 正規表現iniファイル
            regExpIniInfo.fileSave(stFileName);
        }

         /// <summary>
        /// プレーヤーiniファイル情報 生成
        /// </summary>
        public PlayerInfo createPlayerInfo()
        {
            // Returns a separate PlayerInfo with the ten layout and volume fields copied, so the
            // caller can change it without altering the playerInfo held here.
            PlayerInfo pInfo = new PlayerInfo();

            pInfo.left = playerInfo.left;
            pInfo.top = playerInfo.top;
            pInfo.width = playerInfo.width;
            pInfo.height = playerInfo.height;
            pInfo.volume = playerInfo.volume;
            pInfo.commentWidth = playerInfo.commentWidth;
            pInfo.commentDateWidth = playerInfo.commentDateWidth;
            pInfo.playTimeWidth = playerInfo.playTimeWidth;
            pInfo.rightWidth = playerInfo.rightWidth;
            pInfo.groupListWidth = playerInfo.groupListWidth;

            return pInfo;
        }
    }
}
