/*
 * Turns one raw chat element string into a comment object using two regular expressions. One
 * splits the element into its attribute text and inner text, and the other walks the name="value"
 * pairs. Inner text and mail are HTML-unescaped through UrlUtils. Numeric and flag attributes fall
 * back to zero, the default date or false when they do not parse, so bad attribute values never
 * abort construction.
 */
using System;
using System.Text.RegularExpressions;
using DalvoDex.player.utils;

namespace DalvoDex.overlay.NicoLiveAPI
{
	/// <summary>
	/// 受信するコメントの情報
	/// </summary>
	public class NicoLiveComment
	{
		/// <summary>
		/// xml形式のコメントをパースする時の正規表現
		/// </summary>
		private static Regex regExChat = new Regex("^\\<chat (?<attr>(.*=\".*\")*)\\s*\\>(?<comment>.*)\\</chat\\>$");

		/// <summary>
		/// xml形式の属性情報をパースする時の正規表現
		/// </summary>
		private static Regex regExAttr = new Regex("(?<paramName>[0-9^a-z_]*)=\"(?<paramValue>[^\"]*)\"");

		private const string xml_chat = "^\\<chat (?<attr>(.*=\".*\")*)\\s*\\>(?<comment>.*)\\</chat\\>$";
		private const string xml_attr = "(?<paramName>[0-9^a-z_]*)=\"(?<paramValue>[^\"]*)\"";

		private const string attr_thread = "thread";
		private const string attr_no = "no";
		private const string attr_vpos = "vpos";
		private const string attr_date = "date";
		private const string attr_mail = "mail";
		private const string attr_user_id = "user_id";
		private const string attr_anonymity = "anonymity";
		private const string attr_premium = "premium";

		/// <summary>
		/// コメント内容
		/// </summary>
		public string comment { get; set; }
		/// <summary>
		/// 匿名フラグ
		/// </summary>
		public bool anonymity { get; set; }
		/// <summary>
		/// コメント日時
		/// </summary>
		public DateTime date { get; set; }
		/// <summary>
		/// unix時間
		/// </summary>
		public long longDate { get; set; }
		/// <summary>
		/// コメント修飾
		/// </summary>
		public string mail { get; set; }
		/// <summary>
		/// ？ 歯抜けのコメント番号。コメントサーバー上の保存順。
		/// </summary>
		public int no { get; set; }
		/// <summary>
		/// コメントスレッドID ※固定(再接続で変わる?)
		/// </summary>
		public string thread { get; set; }
		/// <summary>
		/// ユーザーID
		/// </summary>
		public string userId { get; set; }
		/// <summary>
		/// ？ コメントの再生位置。タイムシフト再生時のみ使用？ リアルタイムにコメントサーバへアクセスした時は無効。
		/// </summary>
		public int vpos { get; set; }
		/// <summary>
		/// プレミアム会員かどうか
		/// </summary>
		public bool premium { get; set; }

		/// <summary>
		/// Empty constructor for callers that set the properties directly, as NicoLiveXml.load
		/// does.
		/// </summary>
		public NicoLiveComment()
		{
		}
		/// <summary>
		/// コンストラクタ
		/// </summary>
		/// <param name="xmldata"></param>
		public NicoLiveComment(string xmldata)
		{
			// The pattern is anchored at both ends: the string must start with '<chat ' (with a
			// space) and end with '</chat>'.
			Match mc = regExChat.Match(xmldata);
			// On no match every property stays at its type default, so a self-closing '<chat/>'
			// yields an empty comment object.
			if (mc.Success)
			{
				string entity = mc.Groups["attr"].ToString();
				comment = mc.Groups["comment"].ToString();
				comment = UrlUtils.htmlUnsanitise(comment);
				string[] attr = entity.Split(' ');
				// Attribute names may contain only lowercase letters, digits, '_' and a literal
				// '^', so each attr_* key below matches as written; unknown names fall through
				// every branch.
				MatchCollection mcAttr = regExAttr.Matches(entity);
				// Example: for '<chat no="5" date="60" premium="1">hi</chat>' the loop sets no to
				// 5, date to 1970-01-01 09:01:00 and premium to true, while vpos stays 0.
				foreach (Match item in mcAttr)
				{
					var paramName = item.Groups["paramName"].Value;
					var paramVal = item.Groups["paramValue"].Value;
					if (NicoLiveComment.attr_thread.Equals(paramName))
					{
						thread = paramVal;
					}
					else if (NicoLiveComment.attr_vpos.Equals(paramName))
					{
						try
						{
							vpos = int.Parse(paramVal);
						}
						catch (Exception)
						{
							vpos = 0;
						}
					}
					else if (NicoLiveComment.attr_no.Equals(paramName))
					{
						try
						{
							no = int.Parse(paramVal);
						}
						catch (Exception)
						{
							no = 0;
						}
					}
					else if (NicoLiveComment.attr_date.Equals(paramName))
					{
						try
						{
							long l = long.Parse(paramVal);
							date = NicoLiveUtils.getUnixDateTime(l);

						}
						catch (Exception)
						{
							// A non-numeric date leaves DateTime.MinValue rather than aborting.
							date = default(DateTime);
						}
					}
					else if (NicoLiveComment.attr_mail.Equals(paramName))
					{
						// mail is unescaped like the comment text, while thread and userId are
						// stored exactly as captured.
						mail = UrlUtils.htmlUnsanitise(paramVal);
					}
					else if (NicoLiveComment.attr_user_id.Equals(paramName))
					{
						userId = paramVal;
					}
					else if (NicoLiveComment.attr_anonymity.Equals(paramName))
					{
						try
						{
							int i = int.Parse(paramVal);
							// Only 1 counts as anonymous; other numbers or bad text give false.
							if (i == 1)
							{
								anonymity = true;
							}
							else
							{
								anonymity = false;
							}
						}
						catch (Exception)
						{
							anonymity = false;
						}
					}
					else if (NicoLiveComment.attr_premium.Equals(paramName))
					{
						try
						{
							int i = int.Parse(paramVal);
							if (i == 1)
							{
								this.premium = true;
							}
							else
							{
								this.premium = false;
							}
						}
						catch (Exception)
						{
							this.premium = false;
						}
					}
				}
			}

		}
	}
}
