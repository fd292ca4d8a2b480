/*
 * Holds one shared instance that bundles the option settings, ini settings, command-line
 * information and favorites list for the player side. initialize builds a fresh instance from the
 * objects passed in, and getInstance returns it. realiveHistoryList stays null until something
 * assigns it through its public setter.
 */
using DalvoDex.player.data;
using DalvoDex.overlay.data;

namespace DalvoDex.player.data
{
    /// <summary>
    /// メディアプレーヤー・コントロールクラス（シングルトンになっています）
    /// </summary>
    public class MediaPlayerControl
    {
        /// <summary>
        /// インスタンス
        /// </summary>
        private static MediaPlayerControl mediaPlayerControl;

        /// <summary>オプション情報</summary>
        public OptionInfo optionInfo { get; set; }

        /// <summary>ini情報</summary>
        public IniFileInfo iniFileInfo { get; private set; }

        /// <summary>コマンドライン情報</summary>
        public CommandLineInfo commandLineInfo { get; set; }

        /// <summary>リアルタイム放送履歴リスト</summary>
        public RealiveHistoryList2 realiveHistoryList { get; set; }

        /// <summary>お気に入りリスト</summary>
        public FavoriteList2 favoriteList { get; private set; }

        /// <summary>
        /// コンストラクタ
        /// </summary>
        private MediaPlayerControl()
        {
            // realiveHistoryList
            realiveHistoryList = null;

            // お気に入りリスト
            favoriteList = null;
        }

        /// <summary>
        /// メディアプレーヤー・コントロールの生成
        /// </summary>
        public static void initialize(OptionInfo optionInfo, IniFileInfo iniFileInfo, CommandLineInfo commandLineInfo, FavoriteList2 favoriteList)
        {
            // メディアプレーヤー・コントロールの生成
            mediaPlayerControl = new MediaPlayerControl();

            // オプション情報
            mediaPlayerControl.optionInfo = optionInfo;

            // ini情報
            mediaPlayerControl.iniFileInfo = iniFileInfo;

            // コマンドライン情報
            mediaPlayerControl.commandLineInfo = commandLineInfo;

            // お気に入りリスト
            mediaPlayerControl.favoriteList = favoriteList;
        }

        /// <summary>
        /// メディアプレーヤー・コントロールの取得
        /// </summary>
        public static MediaPlayerControl getInstance()
        {
            // Returns null until initialize has run. Each initialize call replaces the instance,
            // so references taken earlier keep pointing at the old one.
            return mediaPlayerControl;
        }
    }
}
