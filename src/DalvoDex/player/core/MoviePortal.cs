/*
 * Base class for comment sources. It holds the comment lists, counts and default color that every
 * source uses, and leaves login, loading, polling and posting to subclasses. It maps comment vpos
 * values forward through the per-URL shift list and back. It also saves raw responses to
 * timestamped files and provides blocking HTTP GET and POST helpers that read replies as UTF-8.
 * CookieControl keeps one static cookie container shared by all code.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using System.Web;
using System.Windows.Forms;

using DalvoDex.player.data;

namespace DalvoDex.player.core
{
	/// <summary>
	/// コメント取得先(ポータル)の基底クラス
	/// </summary>
	public abstract class MoviePortal
	{
		/// <summary>
		/// POSTの本文を書く前にヘッダを設定するdelegate
		/// </summary>
		public delegate void SetHttpHeaderDelegate(HttpWebRequest req);
		/// <summary>
		/// Invoked after ContentType, the cookies and the Referer are set, so it can override them.
		/// ContentLength is set afterwards from the body bytes and replaces any value set here.
		/// </summary>
		public SetHttpHeaderDelegate onSetHttpPostHeader;

		/// <summary> 自動保存するコメントファイルの拡張子 </summary>
		public const string saveCommentFileExt = "xml";

		protected OptionInfo optionInfo;
		protected FavoriteInfo favoriteInfo;
		protected Control _parent;
		/// <summary> コメントの既定色(お気に入りの色、なければオプションの色) </summary>
		public string commentColor;

		public bool isLogin;
		public CommentUrlInfo commentUrlInfo;
		/// <summary> コメント数(サーバのlast_res) </summary>
		public int commentCount;
		public int playCount;
		public int myListCount;
		public int commentGetCount;
		/// <summary> 動画の長さ(秒) </summary>
		public int commentInternal;

		/// <summary> 読み込んだ全コメント </summary>
		public List<nicoComment> comList;
		/// <summary> 表示待ちコメント(vpos順) </summary>
		public List<nicoComment> beforeList;
		/// <summary> getNewCommentで届いた新着コメント </summary>
		public List<nicoComment> updateList;
		public List<string> tagList;

		public MoviePortal(OptionInfo optionInfo, FavoriteInfo favoriteInfo, Control parent)
		{
			this.optionInfo = optionInfo;
			this.favoriteInfo = favoriteInfo;
			this._parent = parent;

			comList = new List<nicoComment>();
			beforeList = new List<nicoComment>();
			updateList = new List<nicoComment>();
			tagList = new List<string>();

			// お気に入りの色が無ければオプションの色
			if (favoriteInfo != null && favoriteInfo.commentColor != null && favoriteInfo.commentColor.Length > 0) {
				commentColor = favoriteInfo.commentColor;
			} else {
				commentColor = optionInfo.commentColor;
			}
		}

		public static void staticInit(RegExpIniInfo regExpIniInfo)
		{
		}

		public abstract bool login(string stUrl);
		public abstract void loadComment(CommentUrlInfo commentUrlInfo, int nCnt);
		public abstract void loadLocalComment(CommentUrlInfo commentUrlInfo, FavoriteInfo favoriteInfo, int nCnt);
		public abstract void getNewComment(int nCnt);
		public abstract int PostComment(string mail, string comment, int vpos);

		/// <summary>
		/// vposの昇順
		/// </summary>
		public static int comp_vpos(nicoComment x, nicoComment y)
		{
			// Intended for List.Sort. Comments with equal vpos have no guaranteed relative order,
			// because List.Sort is not stable.
			return x.vpos.CompareTo(y.vpos);
		}

		#region コメント時差
		// 時差情報の読み方：position・shift・viewposはどれもvposと同じ1/100秒単位で、
		// 各エントリはvposがpositionより後のコメントに効く(複数あればpositionが最も大きいもの)。
		// prevは shift だけ前へ、backは shift だけ後ろへ、setはposition以降の区間をviewposから始まるように移す。

		private CommentShiftInfo getShiftInfo(int vpos)
		{
			// Returns the entry with the largest targetPosition that is at most vpos; on a tie the
			// later entry in the list wins because of <=. Example: with entries at 1000 and 3000,
			// vpos 2500 picks 1000 and vpos 3000 picks 3000. A vpos before every entry, or a null
			// commentUrlInfo, yields null.
			CommentShiftInfo target = null;
			if (commentUrlInfo == null) {
				return null;
			}
			foreach (CommentShiftInfo info in commentUrlInfo.commentShiftList) {
				if (info.targetPosition <= vpos && (target == null || target.targetPosition <= info.targetPosition)) {
					target = info;
				}
			}
			return target;
		}

		private static int shiftVPos(CommentShiftInfo info, int vpos)
		{
			// Examples: prevShift with shift 200 maps 1500 to 1300. setTime with targetPosition
			// 3000 and viewPos 500 maps 3200 to 700. Any other mode leaves vpos unchanged.
			switch (info.mode) {
				case CommentShiftMode.prevShift:
					return vpos - info.shift;
				case CommentShiftMode.backShift:
					return vpos + info.shift;
				case CommentShiftMode.setTime:
					return info.viewPos + (vpos - info.targetPosition);
			}
			return vpos;
		}

		/// <summary>
		/// 時差情報をコメントのvposに適用する
		/// </summary>
		public void shiftCommentVPos(nicoComment comment)
		{
			CommentShiftInfo info = getShiftInfo(comment.vpos);
			if (info != null) {
				// The comment is changed in place, so applying this twice to the same comment
				// shifts it twice.
				comment.vpos = shiftVPos(info, comment.vpos);
			}
		}

		/// <summary>
		/// 表示上のvposを元の(サーバの)vposに戻す
		/// </summary>
		public int backShiftCommentVPos(int vpos)
		{
			if (commentUrlInfo == null) {
				return vpos;
			}
			// 後ろの区間(positionの大きい方)から、戻した位置がその区間に入るものを探す
			List<CommentShiftInfo> shiftList = new List<CommentShiftInfo>(commentUrlInfo.commentShiftList);
			// The list is copied before sorting, so the order of commentUrlInfo.commentShiftList
			// itself is not changed. The delegate sorts by targetPosition, largest first.
			shiftList.Sort(delegate(CommentShiftInfo x, CommentShiftInfo y) { return y.targetPosition.CompareTo(x.targetPosition); });
			foreach (CommentShiftInfo info in shiftList) {
				int original;
				switch (info.mode) {
					case CommentShiftMode.prevShift:
						original = vpos + info.shift;
						break;
					case CommentShiftMode.backShift:
						original = vpos - info.shift;
						break;
					case CommentShiftMode.setTime:
						original = vpos - info.viewPos + info.targetPosition;
						break;
					default:
						original = vpos;
						break;
				}
				// A candidate is accepted only if the forward lookup of the restored vpos picks
				// this same entry. Example: setTime at 3000 with viewPos 500 turns 700 into 3200,
				// and getShiftInfo(3200) returns that entry, so 3200 is returned. If no entry
				// passes, vpos comes back unchanged.
				if (getShiftInfo(original) == info) {
					return original;
				}
			}
			return vpos;
		}
		#endregion

		#region コメント自動保存
		protected void saveAutoComment(string videoId, string html)
		{
			// The file name is videoId, an underscore and the local time to the second, plus .xml.
			// Two saves for the same video within one second get the same name, and the later
			// write replaces the earlier file.
			saveCommentFile(videoId + "_" + DateTime.Now.ToString("yyyyMMddHHmmss") + "." + saveCommentFileExt, html);
		}

		protected void saveAutoUpdateComment(string videoId, string html)
		{
			saveCommentFile(videoId + "_update_" + DateTime.Now.ToString("yyyyMMddHHmmss") + "." + saveCommentFileExt, html);
		}

		private void saveCommentFile(string fileName, string html)
		{
			if (!Directory.Exists(optionInfo.commentPath)) {
				Directory.CreateDirectory(optionInfo.commentPath);
			}
			// UTF8Encoding(false) writes the text without a byte order mark. The folder is created
			// first when it is missing.
			File.WriteAllText(Path.Combine(optionInfo.commentPath, fileName), html, new UTF8Encoding(false));
		}
		#endregion

		#region HTTP
		protected string HttpGet(string url, ref CookieContainer cookie)
		{
			HttpWebRequest req = (HttpWebRequest)WebRequest.Create(url);
			req.Method = "GET";
			req.CookieContainer = cookie;
			return getResponseText(req);
		}

		protected string HttpPost(string url, Hashtable form, ref CookieContainer cookie)
		{
			StringBuilder sb = new StringBuilder();
			// Keys and values are URL-encoded as UTF-8 and a null value is sent as empty. For
			// example, key "a b" with value "x&y" becomes a+b=x%26y. Hashtable enumeration order
			// is not defined, so field order in the body can vary.
			foreach (DictionaryEntry entry in form) {
				if (sb.Length > 0) {
					sb.Append("&");
				}
				sb.Append(HttpUtility.UrlEncode(entry.Key.ToString(), Encoding.UTF8));
				sb.Append("=");
				sb.Append(HttpUtility.UrlEncode(entry.Value == null ? "" : entry.Value.ToString(), Encoding.UTF8));
			}
			return HttpPost(url, sb.ToString(), ref cookie);
		}

		protected string HttpPost(string url, string body, ref CookieContainer cookie)
		{
			// The cookie argument is taken by ref but never reassigned. Cookies from the response
			// are stored in the same container object the caller passed.
			return post(url, Encoding.UTF8.GetBytes(body), null, cookie);
		}

		protected string HttpPostUTF8(string url, string body, string referer, ref CookieContainer cookie)
		{
			// This differs from HttpPost(string, string, ...) only in passing a Referer; both send
			// the body as UTF-8.
			return post(url, Encoding.UTF8.GetBytes(body), referer, cookie);
		}

		private string post(string url, byte[] data, string referer, CookieContainer cookie)
		{
			HttpWebRequest req = (HttpWebRequest)WebRequest.Create(url);
			req.Method = "POST";
			req.ContentType = "application/x-www-form-urlencoded";
			req.CookieContainer = cookie;
			if (referer != null) {
				req.Referer = referer;
			}
			if (onSetHttpPostHeader != null) {
				onSetHttpPostHeader(req);
			}
			req.ContentLength = data.Length;
			using (Stream stream = req.GetRequestStream()) {
				stream.Write(data, 0, data.Length);
			}
			return getResponseText(req);
		}

		private static string getResponseText(HttpWebRequest req)
		{
			// GetResponse throws WebException for error statuses, so a non-success reply never
			// reaches the reader. The body is always decoded as UTF-8, whatever charset the server
			// declares.
			using (HttpWebResponse res = (HttpWebResponse)req.GetResponse())
			using (StreamReader reader = new StreamReader(res.GetResponseStream(), Encoding.UTF8)) {
				return reader.ReadToEnd();
			}
		}
		#endregion
	}

	/// <summary>
	/// ニコニコのログインクッキー(全インスタンスで共有)
	/// </summary>
	public class CookieControl
	{
		/// <summary>
		/// This stays null until some code assigns it. A request given a null CookieContainer
		/// neither sends nor keeps cookies.
		/// </summary>
		public static CookieContainer nicoCookie = null;
	}
}
