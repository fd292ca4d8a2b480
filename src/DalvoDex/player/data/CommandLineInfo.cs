using System;

namespace DalvoDex.player.data
{
    /// <summary>
    /// 番組プレーヤーのコマンドライン情報
    /// </summary>
    public class CommandLineInfo
    {
        /// <summary> プレーヤーが待ち受けるTCPポート </summary>
        public int tcpPort { get; set; }
        public PlayerMode playerMode { get; set; }
        /// <summary> お気に入り(グループ)ファイル名 </summary>
        public string fileName { get; set; }
        public string favoriteId { get; set; }
        public string groupId { get; set; }
        /// <summary> ダイレクトプレーのURL </summary>
        public string url { get; set; }
    }
}
