namespace DalvoDex.overlay.NicoLiveAPI
{
	/// <summary>
	/// ニコ生の定数。
	/// </summary>
	public class NicoLiveConst
	{
		/// <summary>
		/// 配信終了済みか(放送済み)
		/// </summary>
		public const string CHANNELINFO_DONE = "done";
		/// <summary>
		/// 配信終了済みか(放送済み) デフォルト
		/// </summary>
		public const bool DEFAULT_CHANNELINFO_DONE = true;
		/// <summary>
		/// スレッドID。過去ログコメントの取得に使用
		/// </summary>
		public const string CHANNELINFO_THREAD_ID = "thread_id";
		/// <summary>
		/// 運営コメント投稿用HTTPサーバー
		/// </summary>
		public const string CHANNELINFO_MS = "ms";
		/// <summary>
		/// メッセージサーバーからコメント情報を受信する際のポート番号
		/// </summary>
		public const string CHANNELINFO_MS_PORT = "ms_port";
		/// <summary>
		/// 運営からコメントを投稿する為に接続する際のポート番号
		/// </summary>
		public const string CHANNELINFO_HTTP_PORT = "http_port";
		/// <summary>
		/// コミュニティ毎の番号(第1放送局:82000, TOKYO MX:83000, テレ玉(埼玉テレビ):84000, チバテレ:85000, tvk(テレビ神奈川):86000)
		/// </summary>
		public const string CHANNELINFO_CHANNEL_NO = "channel_no";
		/// <summary>
		/// コミュニティ名
		/// </summary>
		public const string CHANNELINFO_CHANNEL_NAME = "channel_name";
		/// <summary>
		/// ジャンルID
		/// </summary>
		public const string CHANNELINFO_GENRE_ID = "genre_id";
		/// <summary>
		/// twitter連動がONになってるかどうか
		/// </summary>
		public const string CHANNELINFO_TWITTER_ENABLED = "twitter_enabled";
		/// <summary>
		/// cc会員限定表示が有効になってるかどうか
		/// </summary>
		public const string CHANNELINFO_VIP_FOLLOWER_DISABLED = "vip_follower_disabled";
		/// <summary>
		/// twitter連動モードの人数
		/// </summary>
		public const string CHANNELINFO_TWITTER_VIP_MODE_COUNT = "twitter_vip_mode_count";
		/// <summary>
		/// コミュニティのタグ
		/// </summary>
		public const string CHANNELINFO_TWITTER_HASHTAG = "twitter_hashtag";
		/// <summary>
		/// TwitterのAPI URL
		/// </summary>
		public const string CHANNELINFO_TWITTER_API_URL = "twitter_api_url";
		/// <summary>
		/// 過去ログ取得の際に必要な情報
		/// </summary>
		public const string CHANNELINFO_BASE_TIME = "base_time";
		/// <summary>
		/// 開場時刻
		/// </summary>
		public const string CHANNELINFO_OPEN_TIME = "open_time";
		/// <summary>
		/// 開演時刻
		/// </summary>
		public const string CHANNELINFO_START_TIME = "start_time";
		/// <summary>
		/// 終演時刻
		/// </summary>
		public const string CHANNELINFO_END_TIME = "end_time";
		/// <summary>
		/// ユーザID
		/// </summary>
		public const string CHANNELINFO_USER_ID = "user_id";
		/// <summary>
		/// 放送者がプレミアム会員かどうか
		/// </summary>
		public const string CHANNELINFO_IS_PREMIUM = "is_premium";
		/// <summary>
		/// ニックネーム
		/// </summary>
		public const string CHANNELINFO_NICKNAME = "nickname";
	}
}
