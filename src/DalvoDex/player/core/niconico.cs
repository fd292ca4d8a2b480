/*
 * Talks to the video site's web APIs to log in, fetch a video's comment thread, merge comments
 * cached in local XML files, poll for newer comments and post new ones, feeding the lists and
 * counters kept by the MoviePortal base class. login fills the shared cookie container that every
 * later request here passes along. getMovieInfo and setMovieInfo then parse the watch URL and the
 * getflv reply to set the message server, thread id, user id and premium flag, so a load must run
 * before getNewComment or PostComment. Videos whose URL has no letter prefix take a separate path
 * that first asks for a thread key and sends extra request headers. Loaded comments go into
 * comList and beforeList sorted by vpos, while polled ones go only into updateList, with maxNo
 * marking the highest comment number already seen.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using System.Text.RegularExpressions;
using System.Net;
using System.IO;
using System.Xml;

using System.Windows.Forms;
using System.Drawing;


using DalvoDex.player.utils;
using DalvoDex.player.data;

namespace DalvoDex.player.core
{
	/// <summary>
	/// Per-video session state: the string fields below start empty and are filled by parsing the
	/// watch URL and the server's replies, then reused by later requests for the same video.
	/// </summary>
	public class niconico : MoviePortal
	{
		private const string nicovideo_uri_ = "http://www.nicovideo.jp";
		
		private const string URI_Login		= "https://secure.nicovideo.jp/secure/login?site=niconico";

		/// <summary>
		/// Matches only a full watch URL: letters before the digits become videotype (possibly
		/// empty) and the digits videoid, e.g. a URL ending in sm123 gives sm and 123. An empty
		/// videotype selects the thread-key path in getCommentXML and getNewComment.
		/// </summary>
		private const string REGEX_PTN_sm_uri = @"^http://www.nicovideo.jp/watch/(?<videotype>[a-z]*)(?<videoid>[0-9]+)$";
		private static Regex regex_uri = new Regex(REGEX_PTN_sm_uri);

		/// <summary>
		/// Built-in player pattern that staticInit falls back to; its whole match becomes
		/// videoPlayerUrl, which is sent as the Referer for the getflv POST and for posting
		/// comments.
		/// </summary>
		public const string REGEX_PTN_player = @"http://res.nimg.jp/swf/player/nicoplayer.swf\?ts=(?<playerId>[0-9]+)";
		/// <summary>
		/// Stays null until staticInit runs; getMovieInfo calls Match on it with no null check, so
		/// staticInit must come first.
		/// </summary>
		private static Regex regPlayer = null;

		private const string URI_getflv		= "http://flapi.nicovideo.jp/api/getflv?v=";
		private const string URI_ch_getflv	= "http://flapi.nicovideo.jp/api/getflv";
		private const string URI_ch_referer	= "http://res.nimg.jp/swf/player/nicoplayer.swf?ts=";
		private const string URI_PostKey	= "http://flapi.nicovideo.jp/api/getpostkey/?";
		private const string URI_getThreadKey = "http://flapi.nicovideo.jp/api/getthreadkey?language_id=0&thread=";
		private const string URI_Origin		= "http://res.nimg.jp";

		private const string THUMBNAIL_URL = "http://ext.nicovideo.jp/api/getthumbinfo/";

		/// <summary>
		/// Saved comment file names: video id, an underscore and a 14-digit timestamp that
		/// getLocalCommentFile compares with the current time; update files carry _update_ before
		/// the timestamp.
		/// </summary>
		public const string REGEX_PTN_commentFile  = @"(?<videotype>[a-z]*)(?<videoid>[0-9]+)_(?<commentDate>[0-9]{14})\.xml";
		public const string REGEX_PTN_updateCommentFile = @"(?<videotype>[a-z]*)(?<videoid>[0-9]+)_update_(?<commentDate>[0-9]{14})\.xml";
		private static Regex regex_commentFile = new Regex(REGEX_PTN_commentFile);
		private static Regex regex_updateCommentFile = new Regex(REGEX_PTN_updateCommentFile);

		/// <summary>
		/// Points at the shared CookieControl.nicoCookie after login, so all instances send the
		/// same session cookies; it is set to null when login fails, which makes getMovieInfo
		/// return null.
		/// </summary>
		CookieContainer cookie_login;

		private string vtype = "";
		/// <summary>
		/// Taken from the thread element of each comment reply and sent back in the chat element
		/// when posting.
		/// </summary>
		private string ticket = "";
		private string threadid = "";
		private string messageServer = "";
		private string user_id = "";
		/// <summary>
		/// threadKey and force_184 come from the thread-key reply and are only used on the
		/// empty-videotype path.
		/// </summary>
		private string threadKey = "";
		private string force_184 = "";

		private string videoId;
		/// <summary>
		/// Set in setMovieInfo; when true, posted comments carry a premium attribute.
		/// </summary>
		private bool is_premium;
		/// <summary>
		/// Highest comment number loaded so far; getNewComment treats only chats above it as new.
		/// </summary>
		private int maxNo;
		// The thread's last_res as the server (or a saved reply) last gave it; commentCount may
		// hold the number of cached comments instead.
		private int lastRes;

		private string videoPlayerUrl;

		/// <summary>
		/// Video length divided by 60 plus one, set in setMovieInfo and written into the
		/// thread_leaves range of the empty-videotype request; 99 when the length is missing.
		/// </summary>
		private int nicoVideoLength;

		/**
		 * 初期設定(正規表現など)をします
		 */
		public static new void staticInit(RegExpIniInfo regExpIniInfo)
		{
			// The configured pattern is kept only if it compiles and has a playerId group;
			// GroupNumberFromName returns -1 when the group is absent, and a bad or null pattern
			// throws into the catch, so regPlayer is never left null after this call.
			try {
				regPlayer = new Regex(regExpIniInfo.nicoPlayer);
				if (regPlayer.GroupNumberFromName("playerId")==-1) {
					regPlayer = new Regex(REGEX_PTN_player);
				}
			} catch {
				regPlayer = new Regex(REGEX_PTN_player);
			}
		}

		public niconico(OptionInfo optionInfo, FavoriteInfo favoriteInfo, Control _parent)
			: base(optionInfo, favoriteInfo, _parent)
		{
			// Starting null makes the posting Referer fall back to the thread-id form until a
			// watch page has been read.
			videoPlayerUrl = null;

			//タイムマージン
			nicoVideoLength = 0;
		}

		// Login			
		public override bool login(string stUrl)
		{
			// The form fields mail, password and an empty next_url are posted with the shared
			// cookie container, which collects the session cookies.
			Hashtable data = new Hashtable(3);
			string loginUri = "https://secure.nicovideo.jp/";

			data["mail"] = optionInfo.nicoOption.accountName;
			data["password"] = optionInfo.nicoOption.password;
			data["next_url"] = "";

			//クッキーを共有にしました
			if (CookieControl.nicoCookie == null) {
				// The shared container is created once; later instances reuse it and its cookies.
				CookieControl.nicoCookie = new CookieContainer();
			}
			cookie_login = CookieControl.nicoCookie;

			Uri uri = new Uri(loginUri);
			string result=HttpPost(URI_Login, data, ref cookie_login);

			// Failure is recognised only by the Japanese wrong-address-or-password message in the
			// reply; any other reply marks the portal logged in. On failure the shared container
			// is dropped too, so the next login starts with a fresh one.
			if (result.IndexOf("メールアドレスまたはパスワードが間違っています")!=-1) {
				cookie_login = null;
				CookieControl.nicoCookie = null;
				isLogin = false;
				return false;
			}

			isLogin = true;
			return true;
		}

		private Hashtable getMovieInfo(string URI)
		{
			// Returns the getflv reply as a key/value table, or null when not logged in or the URL
			// is not a watch URL; sets vtype, videoId and videoPlayerUrl along the way.
			if (!isLogin)
				return null;
			if (cookie_login == null)
				return null;

			Match uriMatch = regex_uri.Match(URI);
			if (uriMatch.Success) {
				vtype = uriMatch.Groups["videotype"].ToString();
				videoId = uriMatch.Groups["videoid"].ToString();
			} else {
				return null;
			}

			string html = null;
			// The watch page is read only to find the player URL; a page with no match leaves
			// videoPlayerUrl null.
			html = HttpGet(URI, ref cookie_login);
			Match videoPlayerInfo = regPlayer.Match(html);
			if (videoPlayerInfo.Success) {
				videoPlayerUrl = videoPlayerInfo.Value;
			} else {
				videoPlayerUrl = null;
			}

			// Empty videotype: getflv is asked by POST with the player URL as Referer; otherwise
			// by GET with the id in the query string.
			if (vtype == null || vtype.Length==0) {
				// This handler stays on onSetHttpPostHeader until a later call sets the event to
				// null.
				onSetHttpPostHeader += new MoviePortal.SetHttpHeaderDelegate(setChannelGetFlvHeader);
				string reqdata = "v=" + vtype + videoId;
				html = HttpPostUTF8(URI_ch_getflv, reqdata, videoPlayerUrl, ref cookie_login);
			} else {
				string req = URI_getflv + vtype + videoId;
				html = HttpGet(req, ref cookie_login);
			}

			Hashtable infoTable = new Hashtable();
			// The whole reply is URL-decoded before splitting on '&' and '=', and only pairs that
			// split into exactly two parts are kept, e.g. ms=x&l=125 gives ms to x and l to 125,
			// while a decoded value holding another '=' is dropped.
			string decordHtml = System.Web.HttpUtility.UrlDecode(html, Encoding.UTF8);
			string[] infos = decordHtml.Split(new char[] { '&' });
			foreach (string s in infos) {
				string[] keys = s.Split(new char[] { '=' });
				if (keys.Length == 2) {
					infoTable[keys[0]] = keys[1];
				}
			}

			return infoTable;
		}

		private void setMovieInfo(Hashtable minfo)
		{
			// Absent keys give null here, since a Hashtable returns null for missing keys.
			messageServer=minfo["ms"] as string;
			threadid = minfo["thread_id"] as string;

			string is_pStr = minfo["is_premium"] as string;
			// Only "1" means premium. An error reply has no is_premium key and counts as not premium.
			if (is_pStr != null && is_pStr.Trim()=="1") {
				is_premium = true;
			} else {
				is_premium = false;
			}

			// 99 stays when l is missing or not a number, because Int32.Parse throws into the
			// empty catch; otherwise l=125 gives 125/60+1 = 3.
			nicoVideoLength = 99;
			try {
				string lengStr = minfo["l"] as string;
				nicoVideoLength = Int32.Parse(lengStr);
				nicoVideoLength = (nicoVideoLength / 60) + 1;
			} catch { }

			user_id = minfo["user_id"] as string;
		}

		private XmlTextReader getCommentXML(string URI, int commentCount)
		{
			// Returns a reader over the thread XML for a watch URL, or null when no movie info, no
			// thread or no thread key could be had; commentCount is how many comments to ask for.
			Hashtable minfo = getMovieInfo(URI);
			// 削除された動画などのエラー応答にはスレッドがない
			if (minfo == null || minfo["thread_id"] == null)
				return null;

			setMovieInfo(minfo);

			string html = null;
			if (vtype == null || vtype.Length==0) {
				// The thread-key reply is URL-decoded and scanned for threadkey and force_184; a
				// key that is absent keeps its earlier value.
				string threadKeyReq = URI_getThreadKey + threadid;
				string htmlThreadKey = HttpGet(threadKeyReq, ref cookie_login);
				if (htmlThreadKey == null || htmlThreadKey.Length == 0)
					return null;

				string decordHtml = System.Web.HttpUtility.UrlDecode(htmlThreadKey, Encoding.UTF8);
				string[] infos = decordHtml.Split(new char[] { '&' });
				foreach (string s in infos) {
					string[] keys = s.Split(new char[] { '=' });
					if (keys.Length == 2) {
						if ("threadkey".Equals(keys[0])) {
							threadKey = keys[1];
						} else if ("force_184".Equals(keys[0])) {
							force_184 = keys[1];
						}
					}
				}

				// {0} is the comment count, {1} thread id, {2} user id, {3} thread key, {4}
				// force_184 and {5} nicoVideoLength, e.g. length 3 and count 500 give the body
				// 0-3:100,500.
				string req = String.Format(@"<packet><thread thread=""{1}"" version=""20090904"" user_id=""{2}"" threadkey=""{3}"" force_184=""{4}""/><thread_leaves thread=""{1}"" user_id=""{2}"" threadkey=""{3}"" force_184=""{4}"">0-{5}:100,{0}</thread_leaves></packet>"
					, commentCount, threadid, user_id, threadKey, force_184,nicoVideoLength);

				// The extra message-server headers apply to this post only; setting the event to
				// null afterwards removes every attached handler, including one left from
				// getMovieInfo.
				onSetHttpPostHeader += new MoviePortal.SetHttpHeaderDelegate(setChannelMessageServer2Header);
				html = HttpPost(messageServer, req, ref cookie_login);
				onSetHttpPostHeader = null;
			} else {
				// Other videos send the count as a negative res_from, e.g. 500 gives
				// res_from="-500".
				string req = String.Format(@"<packet><thread res_from=""-{0}"" version=""20061206"" thread=""{1}""/></packet>"
				                          , commentCount, threadid);
				html = HttpPost(messageServer, req, ref cookie_login);
			}

			MemoryStream memoryStream = new MemoryStream(Encoding.UTF8.GetBytes(html), false);
			XmlTextReader reader = new XmlTextReader(memoryStream);
			//保存
			if (optionInfo.commentAutoSave) {
				// The raw reply is saved under type plus id before anything parses it.
				saveAutoComment(vtype + videoId, html);
			}

			return reader;
		}

		/*
		 * サーバから全件とってくる
		 */
		public override void loadComment(CommentUrlInfo commentUrlInfo, int nCnt)
		{
			// Replaces comList with the reply's chats but appends to beforeList, which is then
			// re-sorted by vpos; maxNo is reset so it ends as the highest chat number in the
			// reply.
			this.commentUrlInfo = commentUrlInfo;

			maxNo = 0;
			nicoComment tmpComment;
			
			XmlTextReader reader = getCommentXML(commentUrlInfo.commentUrl, nCnt);
			comList = new List<nicoComment>();
			if (reader != null) {
				XmlDocument doc = new XmlDocument();
				doc.Load(reader);

				// A missing or non-numeric last_res sets both commentCount and lastRes to 0; the
				// thread element also supplies the ticket needed for posting.
				XmlNode node = doc.GetElementsByTagName("thread")[0];
				string sval;
				try {
					sval = node.Attributes["last_res"].Value;
					commentCount = Int32.Parse(sval);
				} catch (Exception) {
					commentCount = 0;
				}
				lastRes = commentCount;
				if (node.Attributes["ticket"] != null) {
					ticket = node.Attributes["ticket"].Value;
				}

				node = doc.GetElementsByTagName("view_counter")[0];
				try
				{
					sval = node.Attributes["video"].Value;
					playCount = Int32.Parse(sval);
				}
				catch (Exception)
				{
					playCount = 0;
				}
				try
				{
					sval = node.Attributes["mylist"].Value;
					myListCount = Int32.Parse(sval);
				}
				catch (Exception)
				{
					myListCount = 0;
				}

				// Each chat is built, coloured with the configured comment colour, vpos-shifted
				// and added to both lists; Application.DoEvents lets the window handle messages
				// between chats of a long thread.
				Color _color = DalvoDexUtils.getCommentColor(this.commentColor);
				XmlNodeList chatList = doc.GetElementsByTagName("chat");
				foreach (XmlNode chatNode in chatList) {
					tmpComment = new nicoComment(chatNode, _parent, optionInfo);
					if(maxNo < tmpComment.no){
						maxNo = tmpComment.no;
					}
					tmpComment.init(_color);

					shiftCommentVPos(tmpComment);

					comList.Add(tmpComment);
					beforeList.Add(tmpComment);
					Application.DoEvents();
				}

				// commentGetCount records the requested count, not the number received.
				commentGetCount = nCnt;

				//beforeListをVPosでsortしておく
				beforeList.Sort(MoviePortal.comp_vpos);

				// Tags and the video length come from the thumbnail info, fetched only when a
				// reply was read.
				GetTags("jp");

			}

			
		}

		/*
		 * ローカルにあるコメント含めてloadする
		 */
		public override void loadLocalComment(CommentUrlInfo commentUrlInfo, FavoriteInfo favoriteInfo,int nCnt)
		{
			this.commentUrlInfo = commentUrlInfo;

			// In local mode cached files are tried first; the server is asked for the whole thread
			// only if none loaded.
			bool load = true;
			if (optionInfo.commentMode == LoadCommentMode.local) {
				if (getLocalCommentFile(commentUrlInfo, favoriteInfo)) {
					//サーバから全件取ってくる必要はない
					load = false;

					//ローカルに他のDBに存在していれば情報不足を考慮
					Hashtable movieInf = getMovieInfo(commentUrlInfo.commentUrl);
					// Movie info is still fetched because posting and polling need the message
					// server, thread id and user id; if it fails the method returns before sorting
					// and tag loading.
					if (movieInf == null)
						return;
					setMovieInfo(movieInf);
										
					//beforeListをVPosでsortしておく
					beforeList.Sort(MoviePortal.comp_vpos);
					commentGetCount = nCnt;

					GetTags("jp");

				}
			}

			//ファイルになかったらネットからロードする
			if (load) {
				loadComment(commentUrlInfo, nCnt);
			}
		}

		public bool getLocalCommentFile(CommentUrlInfo commentUrlInfo, FavoriteInfo favoriteInfo)
		{	
			// Returns true when at least one cached file added comments. An interval of 0 takes
			// every matching file, otherwise only files stamped within that many hours.
			bool loadStatus = false;

			List<string> commentFiles = new List<string>();
			List<string> updateFiles = new List<string>();

			int recentLoadCommentInterval = optionInfo.recentLoadCommentInterval;
			// A favourite registered more than 7 days ago uses loadCommentInterval instead of the
			// recent interval.
			if (favoriteInfo != null) {
				//マークセットされてから時間がたっていれば(LiveCommentクラスからとれるやつ)
				TimeSpan ts = DateTime.Now - favoriteInfo.registerDate;
				if (ts.TotalDays > 7) {
					recentLoadCommentInterval = optionInfo.loadCommentInterval;
				}
			}

			// Also sets vtype and videoId, which the file pattern and later requests use.
			Match uriMatch = regex_uri.Match(commentUrlInfo.commentUrl);
			if (uriMatch.Success) {
				vtype = uriMatch.Groups["videotype"].ToString();
				videoId = uriMatch.Groups["videoid"].ToString();
			} else {
				return false;
			}

			// "_" after the id, so loading sm123 does not take the files of sm1234.
			string[] paths = Directory.GetFiles(optionInfo.commentPath, vtype + videoId + "_*." + saveCommentFileExt);
			foreach (string path in paths) {
				FileInfo fInfo = new FileInfo(path);
				Match cdate = regex_commentFile.Match(fInfo.Name);
				if (cdate.Success) {
					//IFの2番目の条件は、全て読むときはコメントファイルはこれだけ
					if (recentLoadCommentInterval==0) {
						commentFiles.Add(path);
					} else {
						// With an interval of 24, a file stamped 30 hours ago is skipped; any
						// exception while reading the stamp also skips the file.
						string s_cd = cdate.Groups["commentDate"].ToString();
						try {
							DateTime dt_cd = DalvoDexUtils.getDateTime(s_cd);
							TimeSpan timeSp = DateTime.Now - dt_cd;
							if(timeSp.TotalHours <= recentLoadCommentInterval) {
								commentFiles.Add(path);
							}
						} catch {}
					}
				} else {
						cdate = regex_updateCommentFile.Match(fInfo.Name);
					if (cdate.Success) {
						if (recentLoadCommentInterval == 0) {
							updateFiles.Add(path);
						} else {
							string s_cd = cdate.Groups["commentDate"].ToString();
							try {
								DateTime dt_cd = DalvoDexUtils.getDateTime(s_cd);
								TimeSpan timeSp = DateTime.Now - dt_cd;
								if (timeSp.TotalHours <= recentLoadCommentInterval) {
									updateFiles.Add(path);
								}
							} catch { }
						}
					}
				}
			}

			// The first file that yields comments goes through parseCommentData and each later one
			// through parseUpdateCommentData, which skips comment numbers already present; a file
			// giving 0 or -1 leaves the next file on parseCommentData.
			for (int pddi = 0; pddi < commentFiles.Count; pddi++) {
				string path = commentFiles[pddi];
				if (!loadStatus) {
					if (parseCommentData(path) > 0) {
						loadStatus = true;
					}
				} else {
					if (parseUpdateCommentData(path) > 0) {
						loadStatus = true;
					}
				}
			}

			//xmlファイルが1個で、かつupdateが1個以上だったら(古いDB)
			//updateファイルの内容を取得する
			if (commentFiles.Count == 1) {
				// Update files are read only when exactly one full comment file qualified; with
				// none or several they are ignored.
				for (int pddi = 0; pddi < updateFiles.Count; pddi++) {
					string path = updateFiles[pddi];
					if (parseUpdateCommentData(path) > 0) {
						loadStatus = true;
					}
				}
			}

			// commentCount is overwritten with the number of cached comments, replacing the sums
			// built while parsing; lastRes keeps the largest server last_res for PostComment.
			commentCount = comList.Count;
			return loadStatus;
		}

		private int parseCommentData(string fileName)
		{
			// Loads one full comment file into comList and beforeList and returns the number of
			// chats added, or -1 on any exception such as a missing file or bad XML; chats added
			// before the exception stay in the lists.
			string sval;
			int lastres;

			nicoComment tmpComment; 
			FileStream fin = null;

			XmlNode node = null;
			// maxNo restarts at 0 for each full file, so it reflects only this file's chats.
			maxNo = 0;
			Color _color = DalvoDexUtils.getCommentColor(this.commentColor);
			try {
				fin = new FileStream(fileName, FileMode.Open, FileAccess.Read);

				XmlTextReader reader = new XmlTextReader(fin);
				XmlDocument doc = new XmlDocument();
				doc.Load(reader);

				XmlNodeList nodeList = doc.GetElementsByTagName("thread");
				if (nodeList != null && nodeList.Count >0) {
					node = nodeList[0];
					try {
						sval = node.Attributes["last_res"].Value;
						// last_res and the view counters are added to running totals while lastRes
						// keeps the largest last_res; a bad value resets that total to 0.
						commentCount += Int32.Parse(sval);
						lastRes = Math.Max(lastRes, Int32.Parse(sval));
					} catch (Exception) {
						commentCount = 0;
					}
					if (node.Attributes["ticket"] != null) {
						ticket = node.Attributes["ticket"].Value;
					}
				}

				nodeList = doc.GetElementsByTagName("view_counter");
				if (nodeList != null && nodeList.Count > 0) {
					node = nodeList[0];
					try {
						sval = node.Attributes["video"].Value;
						playCount += Int32.Parse(sval);
					} catch (Exception) {
						playCount = 0;
					}
					try {
						sval = node.Attributes["mylist"].Value;
						myListCount += Int32.Parse(sval);
					} catch (Exception) {
						myListCount = 0;
					}
				}

				int cnt = 0;

				nodeList = doc.GetElementsByTagName("chat");
				foreach (XmlNode chatNode in nodeList) {
					tmpComment = new nicoComment(chatNode, _parent, optionInfo);
					if (tmpComment.no > maxNo) {
						//追加ファイルは常に最大
						maxNo = tmpComment.no;
					}

					tmpComment.init(_color);
					shiftCommentVPos(tmpComment);
					comList.Add(tmpComment);
					beforeList.Add(tmpComment);
					cnt++;
					Application.DoEvents();
				}
				lastres = cnt;

			} catch {
				lastres = -1;
			} finally {
				// The stream is closed on every path, and an exception from Close is ignored.
				if (fin != null) {
					try {
						fin.Close();
					} catch { }
				}
			}

			return lastres;

		}

		private int parseUpdateCommentData(string fileName)
		{
			// Merges one update file: counters keep the larger of stored and file values,
			// unparsable values are ignored, and chats whose number is already in comList are
			// skipped. Returns the number added, or -1 on failure.
			string sval;
			int tmpval;

			nicoComment tmpComment;
			FileStream fin = null;

			XmlNode node = null;
			Color _color = DalvoDexUtils.getCommentColor(this.commentColor);
			try {
				fin = new FileStream(fileName, FileMode.Open, FileAccess.Read);

				XmlTextReader reader = new XmlTextReader(fin);
				XmlDocument doc = new XmlDocument();
				doc.Load(reader);

				XmlNodeList nodeList = doc.GetElementsByTagName("thread");
				if (nodeList != null && nodeList.Count > 0) {
					node = nodeList[0];
					try {
						sval = node.Attributes["last_res"].Value;
						tmpval = Int32.Parse(sval);
						lastRes = Math.Max(lastRes, tmpval);

						if (commentCount < tmpval) {
							commentCount = tmpval;
						}
					} catch (Exception) {
					}
					if (node.Attributes["ticket"] != null) {
						ticket = node.Attributes["ticket"].Value;
					}
				}

				nodeList = doc.GetElementsByTagName("view_counter");
				if (nodeList != null && nodeList.Count > 0) {
					node = nodeList[0];
					try {
						sval = node.Attributes["video"].Value;
						tmpval = Int32.Parse(sval);
						if (playCount < tmpval) {
							playCount = tmpval;
						}
					} catch (Exception) {
					}
					try {
						sval = node.Attributes["mylist"].Value;
						tmpval = Int32.Parse(sval);
						if (myListCount < tmpval) {
							myListCount = tmpval;
						}
					} catch (Exception) {
					}
				}

				int cnt = 0;
				nodeList = doc.GetElementsByTagName("chat");
				foreach (XmlNode chatNode in nodeList) {
					tmpComment = new nicoComment(chatNode, _parent, optionInfo);

					//すでに入っているか
					bool add = true;
					// A linear scan per chat; e.g. with numbers 1 to 50 loaded and a file holding
					// 45 to 60, only 51 to 60 are added and 10 is returned.
					foreach (nicoComment com in comList) {
						if (tmpComment.no == com.no) {
							add = false;
							break;
						}
					}

					if (add) {
						//更新ファイルの場合は常に最大
						if (tmpComment.no > maxNo) {
							maxNo = tmpComment.no;
						}

						tmpComment.init(_color);
						shiftCommentVPos(tmpComment);
						comList.Add(tmpComment);
						beforeList.Add(tmpComment);

						cnt++;
					}

					Application.DoEvents();
				}

				return cnt;
			} catch {
				return -1;
			} finally {
				if (fin != null) {
					try {
						fin.Close();
					} catch { }
				}
			}

		}

		/**
		 * 
		 * ニコはlastres以降のコメント数を取ってくる
		 */
		public override void getNewComment(int nCnt)
		{
			//初期化
			updateList.Clear();

			// Polls the message server with the same request forms as getCommentXML, using nCnt as
			// the count and the thread id, user id and server set by an earlier load; no movie
			// info is fetched here.
			nicoComment tmpComment;

			string requestUri;
			string html = null;
			int lastres;
			string sval;
			if (vtype == null || vtype.Length == 0) {
				string threadKeyReq = URI_getThreadKey + threadid;
				string htmlThreadKey = HttpGet(threadKeyReq, ref cookie_login);
				// With no thread-key reply the poll ends with updateList left empty.
				if (htmlThreadKey == null || htmlThreadKey.Length == 0)
					return;

				string decordHtml = System.Web.HttpUtility.UrlDecode(htmlThreadKey, Encoding.UTF8);
				string[] infos = decordHtml.Split(new char[] { '&' });
				foreach (string s in infos) {
					string[] keys = s.Split(new char[] { '=' });
					if (keys.Length == 2) {
						if ("threadkey".Equals(keys[0])) {
							threadKey = keys[1];
						} else if ("force_184".Equals(keys[0])) {
							force_184 = keys[1];
						}
					}
				}

				requestUri = String.Format(@"<packet><thread thread=""{1}"" version=""20090904"" user_id=""{2}"" threadkey=""{3}"" force_184=""{4}""/><thread_leaves thread=""{1}"" user_id=""{2}"" threadkey=""{3}"" force_184=""{4}"">0-{5}:100,{0}</thread_leaves></packet>"
					, nCnt, threadid, user_id, threadKey, force_184, nicoVideoLength);
				onSetHttpPostHeader += new MoviePortal.SetHttpHeaderDelegate(setChannelMessageServer2Header);
				html = HttpPost(messageServer, requestUri, ref cookie_login);
				onSetHttpPostHeader = null;
			} else {
				requestUri = String.Format(@"<packet><thread res_from=""-{0}"" version=""20061206"" thread=""{1}""/></packet>"
												  , nCnt, threadid);
				html = HttpPost(messageServer, requestUri, ref cookie_login);
			}


			//保存
			if (optionInfo.commentAutoSave) {
				// The reply is saved before parsing, through the update saver rather than the one
				// used for full loads.
				saveAutoUpdateComment(vtype + videoId, html);
			}

			MemoryStream memoryStream = new MemoryStream(Encoding.UTF8.GetBytes(html), false);
			XmlTextReader reader = new XmlTextReader(memoryStream);

			if (reader != null) {
				XmlDocument doc = new XmlDocument();
				doc.Load(reader);

				XmlNode node = doc.GetElementsByTagName("thread")[0];
				// Unlike loadComment, a missing value keeps the previous count instead of setting
				// 0; the view counts are replaced, not summed.
				try {
					// コメントのないスレッドにはlast_resがない
					sval = node.Attributes["last_res"].Value;
					lastres = Int32.Parse(sval);
					commentCount = lastres;
					this.lastRes = lastres;
				} catch (Exception) {
				}

				if (node.Attributes["ticket"] != null) {
					ticket = node.Attributes["ticket"].Value;
				}

				node = doc.GetElementsByTagName("view_counter")[0];
				try {
					sval = node.Attributes["video"].Value;
					lastres = Int32.Parse(sval);
					playCount = lastres;
				} catch (Exception) {
				}
				try {
					sval = node.Attributes["mylist"].Value;
					lastres = Int32.Parse(sval);
					myListCount = lastres;
				} catch (Exception) {
				}

				// Chats numbered above maxNo go to updateList only; they are not coloured, shifted
				// or added to comList here. maxNo becomes the number of the last such chat in
				// reply order, e.g. maxNo 120 and chats 118 to 125 give 121 to 125 in updateList
				// and maxNo 125.
				int maxNoTmp=maxNo;
				XmlNodeList chatList = doc.GetElementsByTagName("chat");
				foreach (XmlNode chatNode in chatList) {
					tmpComment = new nicoComment(chatNode, _parent, optionInfo);
					if (tmpComment.no > maxNo) {
						updateList.Add(tmpComment);

						//追加ファイルのことを考えて
						maxNoTmp = tmpComment.no;
					}
				}
				maxNo = maxNoTmp;
			}
		}

		private void GetTags(string domain)
		{
			// Reads the thumbnail info for the current video: length sets commentInternal in
			// seconds, and the tags of the given domain are appended to tagList without clearing
			// it.
			if(videoId == null)
				return;

			string tag;
			string requestUri =  THUMBNAIL_URL + vtype + videoId;
			string html = HttpGet(requestUri, ref cookie_login);
			MemoryStream memoryStream = new MemoryStream(Encoding.UTF8.GetBytes(html), false);
			XmlTextReader reader = new XmlTextReader(memoryStream);

			XmlDocument doc = new XmlDocument();
			doc.Load(reader);

			XmlNodeList nodeList = doc.GetElementsByTagName("length");
			if (nodeList != null && nodeList.Count > 0) {
				// Length is minutes:seconds, e.g. 5:07 gives 5*60+7 = 307.
				string time = nodeList[0].InnerText;
				int dotpos = time.IndexOf(":");
				string ministr = time.Substring(0, dotpos);
				commentInternal = Int32.Parse(ministr)*60;
				string secstr = time.Substring(dotpos+1);
				commentInternal += Int32.Parse(secstr);
			} else {
				commentInternal = 0;
			}

			XmlNode tagsnode = null;
			nodeList = doc.GetElementsByTagName("tags");
			// Only the first tags element whose domain attribute equals the argument is used; with
			// none, no tags are added.
			foreach (XmlNode tnode in nodeList) {
				if (tnode.Attributes["domain"] != null && tnode.Attributes["domain"].Value == domain) {
					tagsnode = tnode;
					break;
				}
			}

			if (tagsnode == null)
				return;

			foreach (XmlNode tnode in tagsnode.ChildNodes) {
				if (tnode.Name == "tag") {
					tag = tnode.InnerText;
					tagList.Add(tag);
				}
			}

			return;
		}

		/*
		 * コメント
		 */
		public override int PostComment(string mail, string comment, int vpos)
		{
			string stringval;
			// Returns the server's chat_result status, -2 when no post key or no reply came back,
			// or -1 when the status is not a number.
			int lastres = this.lastRes;

			// The player's vpos is converted with backShiftCommentVPos before it is sent.
			vpos = backShiftCommentVPos(vpos);

			// Comments are grouped in blocks of 100, so the block number is last_res / 100, e.g.
			// 257 gives block 2. lastRes holds the server's last_res, also after a local load.
			string res = PostComment(ticket, mail, comment, (lastres / 100), vpos);
			if (res == null || res.Length == 0)
				return -2;

			MemoryStream memoryStream = new MemoryStream(Encoding.UTF8.GetBytes(res), false);
			XmlTextReader reader = new XmlTextReader(memoryStream);
			XmlDocument doc = new XmlDocument();
			doc.Load(reader);

			XmlNode node = doc.GetElementsByTagName("chat_result")[0];
			stringval = node.Attributes["status"].Value;
			try {
				return Int32.Parse(stringval);
			} catch {
				return -1;
			}
		}

		public string PostComment(string ticket, string mail, string comment, int block_no, int vpos)
		{
			// Gets a post key for the thread and block, sleeps one second on the calling thread,
			// then posts a chat element to the message server and returns the raw reply, or null
			// if the key reply does not start with postkey=.
			string value = "";

			string requestUri = URI_PostKey + "thread=" + threadid + "&block_no=" + block_no + "&version_sub=2&version=1&device=1&yugi=";
			string res = HttpGet(requestUri, ref cookie_login);
			if (!res.StartsWith("postkey="))
				return null;

			System.Threading.Thread.Sleep(1000);

			// The key is URL-decoded and inserted as is; only the mail and comment text go through
			// UrlUtils.htmlSanitise.
			value = res.Substring("postkey=".Length);
			value = System.Web.HttpUtility.UrlDecode(value);

			string requestData = @"<chat";
			// The premium attribute is written only for premium users, so it is always 1 when
			// present.
			if (is_premium) {
				requestData += @" premium=""" + (is_premium ? "1" : "0") + "\"";
			}
			requestData += @" postkey=""" + value + @""" user_id=""" + user_id + @""" ticket=""" + ticket + @""" mail=""" + UrlUtils.htmlSanitise(mail) + @""" vpos=""" + vpos.ToString() + @""" thread=""" + threadid + @""">" + UrlUtils.htmlSanitise(comment) + @"</chat>";

			// The player URL found on the watch page is preferred as Referer; otherwise the
			// default player prefix with the thread id appended is used.
			string referer=URI_ch_referer + threadid;
			if (videoPlayerUrl != null) {
				referer = videoPlayerUrl;
			}

			onSetHttpPostHeader += new MoviePortal.SetHttpHeaderDelegate(setPostCommentHeader);
			string response = HttpPostUTF8(messageServer, requestData, referer, ref cookie_login);
			// Clearing the event removes all handlers, so the next post starts with no extra
			// headers.
			onSetHttpPostHeader = null;

			//<?xml version="1.0" encoding="UTF-8"?><chat_result status="0"/>
			return response;
		}

		/// <summary>
		/// Attached for the getflv POST but adds nothing to the request.
		/// </summary>
		private void setChannelGetFlvHeader(HttpWebRequest req)
		{
		}

		/// <summary>
		/// The three header setters are identical: XML content type, Origin of the player host,
		/// automatic gzip and deflate decompression, and a Japanese-first Accept-Language.
		/// </summary>
		private void setChannelMessageServer1Header(HttpWebRequest req)
		{
			req.ContentType = "text/xml";
			req.Headers.Add("Origin", URI_Origin);
			req.AutomaticDecompression = DecompressionMethods.GZip | DecompressionMethods.Deflate;
			req.Headers.Add("Accept-Language", "ja,en-US;q=0.8,en;q=0.6");
		}

		private void setChannelMessageServer2Header(HttpWebRequest req)
		{
			req.ContentType = "text/xml";
			req.Headers.Add("Origin", URI_Origin);
			req.AutomaticDecompression = DecompressionMethods.GZip | DecompressionMethods.Deflate;
			req.Headers.Add("Accept-Language", "ja,en-US;q=0.8,en;q=0.6");
		}

		private void setPostCommentHeader(HttpWebRequest req)
		{
			req.ContentType = "text/xml";
			req.Headers.Add("Origin", URI_Origin);
			req.AutomaticDecompression = DecompressionMethods.GZip | DecompressionMethods.Deflate;
			req.Headers.Add("Accept-Language", "ja,en-US;q=0.8,en;q=0.6");
		}
	}
}
