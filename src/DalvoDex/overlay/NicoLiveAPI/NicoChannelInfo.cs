/*
 * Parses a URL-encoded key=value response into the properties of one channel record. It sets only
 * the keys it recognises and leaves every other property at its previous value. Text fields are
 * stored decoded. The port, number and time fields must parse or the call ends with an exception,
 * while done and is_premium fall back to fixed values on bad input. Times are converted through
 * NicoLiveUtils.getUnixDateTime.
 */
using System;
using System.Web;

namespace DalvoDex.overlay.NicoLiveAPI
{
	/// <summary>
	/// 視聴予約を行ったコミュニティのチャンネル情報。
	/// </summary>
	public class NicoChannelInfo
	{
		/// <summary>
		/// 配信終了済みか(放送済み)
		/// </summary>
		public bool done { get; set; }
		/// <summary>
		/// スレッドID。過去ログコメントの取得に使用
		/// </summary>
		public string threadId { get; set; }
		/// <summary>
		/// 運営コメント投稿用HTTPサーバー
		/// </summary>
		public string messageServer { get; set; }
		/// <summary>
		/// メッセージサーバーからコメント情報を受信する際のポート番号
		/// </summary>
		public int messagePort { get; set; }
		/// <summary>
		/// 運営からコメントを投稿する為に接続する際のポート番号
		/// </summary>
		public int httpPort { get; set; }
		/// <summary>
		/// コミュニティ毎の番号(第1放送局:82000, TOKYO MX:83000, テレ玉(埼玉テレビ):84000, チバテレ:85000, tvk(テレビ神奈川):86000)
		/// </summary>
		public int channelNo { get; set; }
		/// <summary>
		/// コミュニティ名
		/// </summary>
		public string channelName { get; set; }
		/// <summary>
		/// コミュニティのタグ
		/// </summary>
		public string twitterHashTag { get; set; }
		/// <summary>
		/// 過去ログ取得の際に必要な情報
		/// </summary>
		public DateTime baseTime { get; set; }
		/// <summary>
		/// 開場時刻
		/// </summary>
		public DateTime openTime { get; set; }
		/// <summary>
		/// 開演時刻
		/// </summary>
		public DateTime startTime { get; set; }
		/// <summary>
		/// 終演時刻
		/// </summary>
		public DateTime endTime { get; set; }
		/// <summary>
		/// ユーザID
		/// </summary>
		public string userId { get; set; }
		/// <summary>
		/// ニックネーム
		/// </summary>
		public string nickName { get; set; }
		/// <summary>
		/// 放送者がプレミアム会員かどうか
		/// </summary>
		public bool isPremium { get; set; }

		/// <summary>
		/// Works on a fresh or a reused instance. A later duplicate key overwrites an earlier one,
		/// and keys not listed below are ignored. A null res throws from Split.
		/// </summary>
		public void analyze(string res)
		{
			string[] data = res.Split('&');
			foreach (string item in data)
			{
				string[] param = item.Split('=');
				// Pairs without exactly one '=' are skipped, so 'a=b=c' or a bare 'a' changes
				// nothing.
				if (param.Length == 2)
				{
					string value = null;
					// An empty value such as 'ms=' leaves value null, so string fields become null
					// and parsed fields take their failure branch.
					if (param[1] != null && param[1].Length > 0)
					{
						value = HttpUtility.UrlDecode(param[1]);
					}
					if ("done".Equals(param[0]))
					{
						try
						{
							done = bool.Parse(value);
						}
						catch (Exception)
						{
							// bool.Parse accepts only true/false text, so 'done=1' or an empty
							// value lands here and sets done to DEFAULT_CHANNELINFO_DONE, which is
							// true.
							done = NicoLiveConst.DEFAULT_CHANNELINFO_DONE;
						}
					}
					else if ("thread_id".Equals(param[0]))
					{
						threadId = value;
					}
					else if ("ms".Equals(param[0]))
					{
						messageServer = value;
					}
					else if ("ms_port".Equals(param[0]))
					{
						try
						{
							messagePort = int.Parse(value);
						}
						catch (Exception)
						{
							// Unlike done, a bad port stops parsing at once. Properties set from
							// earlier pairs keep their new values, and later pairs are never read.
							throw new Exception("チャンネル情報が不正です。");
						}
					}
					else if ("http_port".Equals(param[0]))
					{
						try
						{
							httpPort = int.Parse(value);
						}
						catch (Exception)
						{
							throw new Exception("チャンネル情報が不正です。");
						}
					}
					else if ("channel_no".Equals(param[0]))
					{
						try
						{
							channelNo = int.Parse(value);
						}
						catch (Exception)
						{
							throw new Exception("チャンネル情報が不正です。");
						}
					}
					else if ("channel_name".Equals(param[0]))
					{
						channelName = value;
					}
					else if ("twitter_hashtag".Equals(param[0]))
					{
						twitterHashTag = value;
					}
					else if ("base_time".Equals(param[0]))
					{
						try
						{
							long l = long.Parse(value);
							// The value is whole seconds since 1970. For example, '60' becomes
							// 1970-01-01 09:01:00 because getUnixDateTime counts from a 09:00
							// base.
							baseTime = NicoLiveUtils.getUnixDateTime(l);
						}
						catch (Exception)
						{
							throw new Exception("チャンネル情報が不正です。");
						}
					}
					else if ("open_time".Equals(param[0]))
					{
						try
						{
							long l = long.Parse(value);
							openTime = NicoLiveUtils.getUnixDateTime(l);
						}
						catch (Exception)
						{
							throw new Exception("チャンネル情報が不正です。");
						}
					}
					else if ("start_time".Equals(param[0]))
					{
						try
						{
							long l = long.Parse(value);
							startTime = NicoLiveUtils.getUnixDateTime(l);
						}
						catch (Exception)
						{
							throw new Exception("チャンネル情報が不正です。");
						}
					}
					else if ("end_time".Equals(param[0]))
					{
						try
						{
							long l = long.Parse(value);
							endTime = NicoLiveUtils.getUnixDateTime(l);
						}
						catch (Exception)
						{
							throw new Exception("チャンネル情報が不正です。");
						}
					}
					else if ("user_id".Equals(param[0]))
					{
						userId = value;
					}
					else if ("is_premium".Equals(param[0]))
					{
						try
						{
							int i = int.Parse(value);
							// Only the exact number 1 means premium; '0', '2' or unparsable text
							// all give false.
							if (i == 1)
							{
								isPremium = true;
							}
							else
							{
								isPremium = false;
							}
                        }
						catch (Exception)
						{
							isPremium = false;
						}
					}
					else if ("nickname".Equals(param[0]))
					{
						nickName = value;
					}
				}
			}
		}
	}
}
