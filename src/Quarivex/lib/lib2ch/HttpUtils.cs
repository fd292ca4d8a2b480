/*
 * Wraps HttpWebRequest for a 2ch-style BBS client: a plain GET, a conditional GET of a thread list
 * that reuses the last body on 304, ranged GETs of a dat file that advance a byte offset, and form
 * POSTs to the write script. An instance carries state between calls: the first ETag it saw, the
 * last thread list, the next range offset, the last status and error text, and a hidden form field
 * taken from a confirm page, which is appended to every later post. writeContent picks a per-host
 * Cookie2chInfo from the board type's Cookie2chList and sends it as cookies. It then classifies
 * the reply by markers in the HTML and hands the response to one of three cookie handlers, which
 * write Set-Cookie values back and save the list when something changed.
 */
using System;
using System.Security.Cryptography;
using System.Text;
using System.Net;
using System.IO;
using System.Text.RegularExpressions;
using System.Collections;
using System.Web;
using System.Windows.Forms;
using System.Threading;
using Quarivex.lib.log;

namespace Quarivex.lib.lib2ch {
    public class HttpUtils {

        public delegate void HttpDelegate();
        /// <summary>
        /// Kind is Unspecified; getUnixTime converts its argument to UTC before subtracting, so the
        /// result counts UTC seconds.
        /// </summary>
        private static DateTime UNIX_EPOCH = new DateTime(1970,1,1,0,0,0,0);

        /// <summary>
        /// Quarivex用 サーバになりすます為のUserAgent
        /// </summary>
        private const string USERAGENT_QUARIVEX = "Monazilla/1.00(Quarivex/1.00)";

        /// <summary>
        /// ETag判別用正規表現
        /// </summary>
        private const string ETAG_PATTERN = "\"(?<ETag>.*)\".*";
        /// <summary>
        /// Not anchored and greedy: the ETag group takes everything between the first and the last
        /// double quote, so "abc-1" yields abc-1 and a weak W/"x" yields x.
        /// </summary>
        private static Regex regex_etag = new Regex(ETAG_PATTERN);

        /// <summary>
        /// cookie判別用正規表現
        /// </summary>
        private const string PARAM_PATTERN = "(?<Name>.*)=(?<Value>.*)";
        /// <summary>
        /// Both groups are greedy, so Name runs up to the last '=' in a piece: "PON=xyz" gives PON
        /// and xyz, while "a=b=c" gives Name "a=b" and Value "c"; a piece with no '=' does not
        /// match and is skipped.
        /// </summary>
        private static Regex regex_pattern = new Regex(PARAM_PATTERN);
        /// <summary>
        /// Needs this exact tag text, attribute order and quoting; name and value may hold only
        /// lowercase ASCII letters, digits and a literal '^', and only the first such input in a
        /// page is used.
        /// </summary>
        private const string PARAM_HIDDEN_PATTERN = "<input type=hidden name=\"(?<name>[a-z^0-9]*)\" value=\"(?<value>[a-z^0-9]*)\">";
        private static Regex regHidden = new Regex(PARAM_HIDDEN_PATTERN);

        /// <summary>
        /// cookie指定用に返ってくるMessage内のコメント
        /// </summary>
        private const string COMMENT_COOKIE = "<!-- 2ch_X:cookie -->";
        /// <summary>
        /// Checked only when the cookie marker is absent, so a page holding the cookie marker is
        /// never classed as an error.
        /// </summary>
        private const string COMMENT_ERROR = "<!-- 2ch_X:error -->";
        /// <summary>
        /// These two phrases are looked for only inside pages that also hold the cookie marker, and
        /// the confirm phrase is tested first.
        /// </summary>
        private const string COMMENT_CONFIRM = "書き込み確認";
        private const string COMMENT_NINPOU = "貴方の忍法帖を作成します";

        /// <summary>
        /// 書き込んだ結果がＯＫだった場合の戻り値
        /// </summary>
        public const int WRITE_OK = 0;

        /// <summary>
        /// 書き込んだ結果がＣｏｎｆｉｒｍだった場合の戻り値
        /// </summary>
        public const int WRITE_CONFIRM = 1;

        /// <summary>
        /// 書き込んだ結果がＮｉｎｐａｕだった場合の戻り値
        /// </summary>
        public const int WRITE_NINPOU = 2;

        /// <summary>
        /// 書き込んだ結果がエラーだった場合の戻り値
        /// </summary>
        public const int WRITE_ERROR = -1;

        /// <summary>
        /// Cookie jar shared by the GET methods of this instance; writeContent builds a separate
        /// container from Cookie2chInfo, so cookies gathered here are not sent with posts.
        /// </summary>
        private CookieContainer cc = null;
        /// <summary>
        /// Taken from the first successful response that carries one and never replaced afterwards;
        /// the list and dat fetches of one instance share it, so If-None-Match always sends that
        /// first value.
        /// </summary>
        private string ETag = null;
        // 304 で返すスレッド一覧(最後に読んだもの)
        private string threadList = null;
        private string[] hiddenExcept = {"subject", "FROM", "mail", "bbs", "time", "key", "MESSAGE" };

        /// <summary>
        /// Decodes every response body; UTF-8 unless the caller sets another encoding, as the
        /// callers in this library do with Shift_JIS.
        /// </summary>
        public Encoding docEncode { get; set; }
        private HttpStatusCode statusCode;
        private string errorCode;
        private string errorMessage;

        /// <summary>
        /// Byte offset for the next HttpGetResList: 0 requests the whole file, a positive value
        /// requests from that offset to the end, and each successful read moves it forward.
        /// </summary>
        public int range { get; set; }

        /// <summary>
        /// Set at the start of every writeContent to the entry for the post's host; the three
        /// cookie handlers write into this object and then save the list.
        /// </summary>
        private Cookie2chInfo cookie2chInfo = null;

        Board2chType boardType;
        /// <summary>
        /// Filled by setConfirmCookieInfo from a confirm page and kept for the life of the
        /// instance; writeContent appends it, unencoded, to each later body, and
        /// setNinpouCookieInfo copies it into the cookie entry.
        /// </summary>
        string hiddenParamName;
        string hiddenParamValue;

        /// <summary>
        /// Set only by HttpGetResList: true when the server answers 203, false on any other
        /// successful status.
        /// </summary>
        public bool datOut{ get; set; }

        public HttpUtils(Board2chType boardType) {
            cc = new CookieContainer();
            docEncode = Encoding.UTF8;
            ETag = null;
            range = 0;
            cookie2chInfo = null;
            this.boardType = boardType;
        }

        /// <summary>
        /// Returns the whole body decoded with docEncode. Errors from GetResponse, including a
        /// WebException for an HTTP error status, reach the caller, while errors raised while
        /// closing the reader or stream are swallowed in finally.
        /// </summary>
        public string HttpGet(string url) {
            Stream st = null;
            StreamReader reader = null;
            string ret = null;
            try {
                HttpWebRequest req = (HttpWebRequest)WebRequest.Create(url);
                req.UserAgent = USERAGENT_QUARIVEX;
                req.CookieContainer = this.cc;
                // Lets the server send gzip; the stream read below is already inflated.
                req.AutomaticDecompression = DecompressionMethods.GZip;
                // A new connection for each request, with no-cache headers asking caches on the
                // way not to serve a stored copy.
                req.KeepAlive = false;
                req.Headers.Add("Pragma","no-cache");
                req.Headers.Add("Cache-Control","no-cache");

                WebResponse res = req.GetResponse();
                st = res.GetResponseStream();
                reader = new StreamReader(st, docEncode);
                ret = reader.ReadToEnd();

           } finally {
                try {
                    if (reader != null) {
                        reader.Close();
                    }
                } catch {
                }
                try {
                    if (st != null) {
                        st.Close();
                    }
                } catch {
                }
            }
            
            return ret;
        }

        /// <summary>
        /// Returns null on any WebException but 304, for which the list last read is returned, and
        /// leaves the status and error text in the private fields.
        /// </summary>
        public string HttpGetThreadList(string url) {

            HttpWebResponse res = null;
            HttpWebRequest req = (HttpWebRequest)WebRequest.Create(url);
            req.UserAgent = USERAGENT_QUARIVEX;
            req.CookieContainer = this.cc;
            req.AutomaticDecompression = DecompressionMethods.GZip;
            // With an ETag the server may answer 304; HttpWebRequest raises that as a
            // ProtocolError WebException, which the catch below handles.
            if (this.ETag != null) {
                req.Headers.Add("If-None-Match", this.ETag);
            }
            req.KeepAlive = false;
            req.Headers.Add("Pragma","no-cache");
            req.Headers.Add("Cache-Control","no-cache");

            try {
                res = (HttpWebResponse)req.GetResponse();
            } catch (WebException e) {
                if (e.Status == WebExceptionStatus.ProtocolError) {
                    // あぼーんを判別する
                    HttpWebResponse errorRes = (HttpWebResponse)e.Response;
                    this.statusCode = errorRes.StatusCode;
                    if (this.statusCode == HttpStatusCode.NotModified) {
                        // 304
                        errorRes.Close();
                        // The list cached at the last successful read; null if this instance has
                        // not read one yet.
                        return this.threadList;
                    } else if (this.statusCode == HttpStatusCode.RequestedRangeNotSatisfiable) {
                        // 416(@2ch:あぼーん) 
                        this.errorMessage = "あぼーん発生によるエラー";
                    }
                    // Every other protocol error, 416 included, stores the status description as
                    // the error code and ends in null.
                    this.errorCode = errorRes.StatusDescription.ToString();
                    errorRes.Close();
                }else{
                    this.errorCode = "GOL0000";		// 独自のエラーコードの為、今のところ"GOL0000"固定で。
                    this.errorMessage = e.Message;
                }
                return null;
            }

            // Only the first ETag is kept; when the header is missing or has no quotes the field
            // stays null and later requests are unconditional.
            if (this.ETag == null) {
                // ETag を取得
                string etag = res.Headers["ETag"];
                if (etag != null) {
                    Match m = regex_etag.Match(etag);
                    if (m.Success) {
                        this.ETag = m.Groups["ETag"].ToString();
                    }
                }
            }

            Stream st = res.GetResponseStream();
            StreamReader reader = new StreamReader(st, docEncode);
            string ret = reader.ReadToEnd();
            reader.Close();
            st.Close();
            // Cached so that a later 304 can return the same text.
            this.threadList = ret;
            return ret;
        }

        /// <summary>
        /// Reads a dat file, or only its tail when range is above 0, and returns the trimmed text.
        /// Any WebException, 304 and 416 included, ends in null, with the status and error text
        /// left in the fields and range unchanged.
        /// </summary>
        public string HttpGetResList(string url) {

            HttpWebResponse res = null;
            HttpWebRequest req = (HttpWebRequest)WebRequest.Create(url);
            req.UserAgent = USERAGENT_QUARIVEX;
            req.CookieContainer = this.cc;
            if (this.ETag != null) {
                req.Headers.Add("If-None-Match", this.ETag);
            }
            // AddRange with one int sends "Range: bytes=N-", asking for everything from offset N
            // to the end.
            if (this.range > 0) {
                // 下位レス通信
                req.AddRange(this.range);
            }
            req.KeepAlive = false;
            req.Headers.Add("Pragma","no-cache");
            req.Headers.Add("Cache-Control","no-cache");

            try {
                res = (HttpWebResponse)req.GetResponse();

                // 203 の場合は datOut とする
                if (res.StatusCode == HttpStatusCode.NonAuthoritativeInformation) {
                    // A 203 on a successful read marks the thread as datOut; the body is still
                    // read and returned below.
                    this.datOut = true;
                } else {
                    this.datOut = false;
                }
            } catch (WebException e) {
                if (e.Status == WebExceptionStatus.ProtocolError) {
                    // あぼーんを判別する
                    HttpWebResponse errorRes = (HttpWebResponse)e.Response;
                    this.statusCode = errorRes.StatusCode;
                    // A 304 sets no message but still fills errorCode and returns null, which
                    // ThreadInfo turns into an empty list of new articles.
                    if (this.statusCode == HttpStatusCode.NotModified) {
                        /**
                         * 304
                         */
                    } else if (this.statusCode == HttpStatusCode.NonAuthoritativeInformation) {
                        /**
                         *  203
                         */
                        this.datOut = true;
                    } else if (this.statusCode == HttpStatusCode.RequestedRangeNotSatisfiable) {
                        /**
                         * 416(@2ch:あぼーん) 
                         */
                        this.errorMessage = "あぼーん発生によるエラー";
                    }
                    this.errorCode = errorRes.StatusDescription.ToString();
                    errorRes.Close();
                }else{
                    this.errorCode = "GOL0000";		// 独自のエラーコードの為、今のところ"GOL0000"固定で。
                    this.errorMessage = e.Message;
                }
                return null;
            }

            this.statusCode = res.StatusCode;

            if (this.ETag == null) {
                // ETag を取得
                string etag = res.Headers["ETag"];
                if (etag != null) {
                    Match m = regex_etag.Match(etag);
                    if (m.Success) {
                        this.ETag = m.Groups["ETag"].ToString();
                    }
                }
            }

            // Advances the offset by the body length minus one, so the next request starts at the
            // last byte already received: from 0 with 1000 bytes, range becomes 999 and the next
            // call asks for bytes=999-. A length of 0 or 1, or -1 when unknown, leaves range as it
            // is.
            if (res.ContentLength > 1) {
                this.range += (int)res.ContentLength - 1;
            }

            Stream st = res.GetResponseStream();
            
            StreamReader reader = new StreamReader(st, docEncode);
            string ret = reader.ReadToEnd();
            // Trim strips leading and trailing whitespace, so when the repeated byte is the
            // previous chunk's final newline it does not reach the parser.
            ret = ret.Trim();
            reader.Close();
            st.Close();
            return ret;
        }

        /// <summary>
        /// Posts args as a form to url and returns WRITE_CONFIRM, WRITE_NINPOU, WRITE_ERROR or 0,
        /// with the page text in response. A page with the cookie marker but neither phrase also
        /// gives 0 and updates no cookies. GetResponse is not wrapped, so an HTTP error status or a
        /// network failure surfaces as an exception.
        /// </summary>
        public int writeContent(string url, Hashtable args, string refererUrl, out string response) {
            int ret = 0;
            HttpWebResponse  res = null;

            Uri uri = new Uri(url);
            // Cookie entries are kept per host name, so different servers of one board type keep
            // separate values.
            cookie2chInfo = Cookie2chList.getInstance(boardType)[uri.Host];
            // An unknown host gets a new entry, copied from the list's default entry when there is
            // one, and the entry is added to the list. The list is saved only later, and only if a
            // handler reports a change.
            if (cookie2chInfo == null) {
                // 新規のドメインな場合の対応
                if (Cookie2chList.getInstance(boardType).defaultCookie == null) {
                    // デフォルトのCookieが無い場合
                    cookie2chInfo = new Cookie2chInfo();
                    cookie2chInfo.Domain = uri.Host;
                } else {
                    // デフォルトのCookieをコピーする
                    Cookie2chInfo base1 = Cookie2chList.getInstance(boardType).defaultCookie;
                    cookie2chInfo = new Cookie2chInfo();
                    cookie2chInfo.Domain = uri.Host;
                    cookie2chInfo.Hap = base1.Hap;
                    cookie2chInfo.ParamName = base1.ParamName;
                    cookie2chInfo.ParamValue = base1.ParamValue;
                    cookie2chInfo.Pon = base1.Pon;
                    cookie2chInfo.Pren = base1.Pren;
                }

                Cookie2chList.getInstance(boardType).Add(cookie2chInfo);
            }

            CookieContainer c = new CookieContainer();
            CookieCollection cs = new CookieCollection();
            // Only the values that are set become cookies; the extra cookie's name comes from the
            // hidden field stored earlier.
            if (cookie2chInfo.Hap != null) {
                Cookie hap = new Cookie("HAP", cookie2chInfo.Hap);
                cs.Add(hap);
            }
            if (cookie2chInfo.Pon != null) {
                Cookie pon = new Cookie("PON", cookie2chInfo.Pon);
                cs.Add(pon);
            }
            if (cookie2chInfo.Pren != null) {
                Cookie pren = new Cookie("PREN", cookie2chInfo.Pren);
                cs.Add(pren);
            }
            if (cookie2chInfo.ParamName != null) {
                Cookie param = new Cookie(cookie2chInfo.ParamName, cookie2chInfo.ParamValue);
                cs.Add(param);
            }

            // The cookies are bound to the post's URI, so the request below sends them to that
            // host.
            c.Add(uri, cs);

            StringBuilder sb = new StringBuilder();
            // Hashtable enumeration order is unspecified, so the order of fields in the body is
            // not fixed.
            foreach(String name in args.Keys){
                if (sb.Length > 0) {
                    sb.Append("&");
                }
                //エンコーディングの修正
                string value = HttpUtility.UrlEncode((string)args[name],Encoding.GetEncoding("shift_jis"));
                sb.Append(string.Format("{0}={1}", name, value));
            }
            if (this.hiddenParamName != null) {
                sb.Append("&").Append(this.hiddenParamName).Append("=").Append(this.hiddenParamValue);
            }
            // After encoding, the body is plain ASCII, so ASCII bytes suffice; the hidden value is
            // ASCII because regHidden only admits such characters.
            byte[] bData = Encoding.ASCII.GetBytes(sb.ToString());

            Thread.Sleep(250);	// 何となく停止してから、書き込むと、けんたうるす連投防止にひっかからなかった。
            // Processes pending window messages during the pause, so the calling form keeps
            // drawing when this runs on the UI thread.
            Application.DoEvents();

            HttpWebRequest req = (HttpWebRequest)WebRequest.Create(url);
            req.Referer = refererUrl;
            req.UserAgent = USERAGENT_QUARIVEX;
            req.Method = "POST";
            req.ContentType = "application/x-www-form-urlencoded";
            req.ContentLength = bData.Length;
            req.KeepAlive = false;
            // Uses the container built above instead of cc, so only the stored cookie entry's
            // values go with the post.
            req.CookieContainer = c;
            
            Stream st = req.GetRequestStream();
            st.Write(bData, 0, bData.Length);
            st.Close();

            res = (HttpWebResponse)req.GetResponse();

            Stream resSt = res.GetResponseStream();
            StreamReader reader = new StreamReader(resSt, docEncode);
            response = reader.ReadToEnd();
            reader.Close();
            resSt.Close();

            // The order of these checks decides the result: the cookie marker wins over the error
            // marker, and any page with neither marker counts as success.
            if (response.IndexOf(COMMENT_COOKIE) != -1) {
                if (response.IndexOf(COMMENT_CONFIRM) != -1) {
                    setConfirmCookieInfo(res, response);
                    ret = WRITE_CONFIRM;
                } else if(response.IndexOf(COMMENT_NINPOU) != -1) {
                    setNinpouCookieInfo(res, response);
                    ret = WRITE_NINPOU;
                }
            } else if (response.IndexOf(COMMENT_ERROR) != -1) {
                ret = WRITE_ERROR;
            } else {
                // 　認証コード入力画面のCookie設定
                setSecondResponseCookieInfo(res);
            }

            return ret;
        }

        /**
         * サーバから返却された書き込み画面Cookieを登録する
         * 　※　2 step認証の１段階目
         */
        private void setConfirmCookieInfo(HttpWebResponse res, string content) {
            // Stores PON and HAP from the confirm page's Set-Cookie header and captures its hidden
            // input into the instance fields; with no Set-Cookie header it returns before looking
            // for the hidden input.
            string setCookie = res.Headers[HttpResponseHeader.SetCookie];
            if (setCookie == null) {
                return;
            }

            // Splitting on ',' as well as ';' breaks combined headers apart; attribute pieces such
            // as path or expires also parse, but they are ignored because only the listed names
            // are stored.
            char[] delim = {';',','};
            string[] setCookies = setCookie.Split(delim);
            foreach(string cookie in setCookies) {
                Match m = regex_pattern.Match(cookie);
                if (m.Success) {
                    string name = m.Groups["Name"].ToString();
                    string value = m.Groups["Value"].ToString();
                    if ("PON".Equals(name)) {
                        this.cookie2chInfo.Pon = value;
                    }else if("HAP".Equals(name)){
                        this.cookie2chInfo.Hap = value;
                    }
                }
            }
            // The hidden field is kept on this instance only; nothing here saves the list.
            Match m2 = regHidden.Match(content);
            if (m2.Success) {
                this.hiddenParamName = m2.Groups["name"].ToString();
                this.hiddenParamValue = m2.Groups["value"].ToString();
            }
        }

        /**
         * サーバから返却された書き込み画面Cookieを登録する
         * 　※　2 step認証の2段階目
         */
        private void setNinpouCookieInfo(HttpWebResponse res, string content) {
            // Stores HAP, PREN and a cookie named like the hidden field, then saves the list only
            // if one of them was present.
            string setCookie = res.Headers[HttpResponseHeader.SetCookie];
            char[] delim = { ';', ',' };
            string[] setCookies = (setCookie != null) ? setCookie.Split(delim) : new string[0];
            bool isModified = false;
            foreach (string cookie in setCookies) {
                Match m = regex_pattern.Match(cookie);
                if (m.Success) {
                    string name = m.Groups["Name"].ToString();
                    string value = m.Groups["Value"].ToString();
                    if ("HAP".Equals(name)) {
                        this.cookie2chInfo.Hap = value;
                        isModified = true;
                    } else if ("PREN".Equals(name)) {
                        this.cookie2chInfo.Pren = value;
                        isModified = true;
                    }else if((this.hiddenParamName != null) && this.hiddenParamName.Equals(name)){
                        this.cookie2chInfo.ParamName = this.hiddenParamName;
                        this.cookie2chInfo.ParamValue = value;
                        isModified = true;
                    }
                }
            }
            // Runs after the loop, so a non-null hidden value from the confirm page replaces any
            // value taken from a cookie above. On its own it does not mark the entry as modified.
            if ((this.hiddenParamName != null) && (this.hiddenParamValue != null)) {
                this.cookie2chInfo.ParamName = this.hiddenParamName;
                this.cookie2chInfo.ParamValue = this.hiddenParamValue;
            }
            if (isModified) {
                Cookie2chList.getInstance(boardType).SaveFile();
            }
        }

    	private void setSecondResponseCookieInfo(HttpWebResponse res) {
			// Handles a page with no markers. It records PREN when it differs from the stored
			// value, and records the hidden-named cookie only if no extra cookie is stored yet.
			// When the list has no default entry, it makes one from the current entry.
			string setCookie = res.Headers[HttpResponseHeader.SetCookie];
			char[] delim = {';',','};
			string[] setCookies = (setCookie != null) ? setCookie.Split(delim) : new string[0];
			
			bool isModified = false;	// 認証コード入力画面のcookieを返却していたら保存する。
			foreach(string cookie in setCookies){
				Match m = regex_pattern.Match(cookie);
				if (m.Success) {
					string name = m.Groups["Name"].ToString();
					string value = m.Groups["Value"].ToString();
					// 認証コード入力画面のCookie
					if ("PREN".Equals(name)) {
						// Compared first so that an unchanged value does not trigger a save.
						if ((this.cookie2chInfo.Pren == null) || (!this.cookie2chInfo.Pren.Equals(value))) {
							this.cookie2chInfo.Pren = value;
							isModified = true;
						}
					}

					// 認証コード入力待ち画面では吐いてくれず2回目以降でセッション的な物を吐いてくるらしい
					if((this.cookie2chInfo.ParamName == null) && (this.hiddenParamName != null) && this.hiddenParamName.Equals(name)){
						this.cookie2chInfo.ParamName = this.hiddenParamName;
						this.cookie2chInfo.ParamValue = value;
						isModified = true;
					}
				}
			}
			// 認証コード画面のパスワードをデフォルトのパスワードに採用
			Cookie2chInfo defInfo = Cookie2chList.getInstance(boardType).defaultCookie;
			// The default entry is created once, from the first post that reaches here, and later
			// posts do not refresh it; new hosts copy it in writeContent.
			if(defInfo == null){
				defInfo = new Cookie2chInfo();
				defInfo.Hap = this.cookie2chInfo.Hap;
				defInfo.ParamName = this.cookie2chInfo.ParamName;
				defInfo.ParamValue = this.cookie2chInfo.ParamValue;
				defInfo.Pon = this.cookie2chInfo.Pon;
				defInfo.Pren = this.cookie2chInfo.Pren;
				Cookie2chList.getInstance(boardType).defaultCookie = defInfo;
				isModified = true;
			}

			if (isModified) {
				Cookie2chList.getInstance(boardType).SaveFile();
			}
		}

        /// <summary>
        /// Converts to UTC and returns whole seconds since 1970-01-01 UTC, dropping the fraction;
        /// e.g. 2000-01-01 00:00:00 UTC gives 946684800. Local or Unspecified inputs are treated as
        /// local time.
        /// </summary>
        public long getUnixTime(DateTime dateTime) {
            dateTime = dateTime.ToUniversalTime();
            return (long)(dateTime - UNIX_EPOCH).TotalSeconds;
        }

        /// <summary>
        /// Decodes &amp;quot;, &amp;lt;, &amp;gt;, &amp;#39;, &amp;nbsp; (to a plain space) and
        /// &amp;amp; by plain text replacement; any other entity is left as it is.
        /// </summary>
        public static string htmlUnsanitise(string str){
            StringBuilder sb = new StringBuilder(str);
            sb.Replace("&quot;", "\"");		//&の置き換えより先にする。
            sb.Replace("&lt;", "<");
            sb.Replace("&gt;", ">");
            sb.Replace("&#39;", "'");
            sb.Replace("&nbsp;", " ");
            // &amp; goes last so that "&amp;lt;" becomes "&lt;" and not "<".
            sb.Replace("&amp;", "&");
            return sb.ToString();
        }
    }
}
