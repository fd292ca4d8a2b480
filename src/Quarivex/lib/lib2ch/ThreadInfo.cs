/*
 * Holds one thread and reads and writes it. getArticleInfoList builds the dat URL from the board
 * URL, or from the thread's read.cgi URL when there is no board. It fetches the file through a
 * reading HttpUtils that keeps its ETag and byte offset, and parses each dat line into an
 * ArticleInfo numbered from a counter that carries on across calls. write posts to the host's
 * bbs.cgi through a second HttpUtils, repeats the post once after a confirm page, and turns ninpou
 * or error replies into ErrorMessage. bbsName, refererUrl and datFile are filled from the URLs
 * when first needed.
 */
using System;
using System.Text;
using System.Text.RegularExpressions;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Collections;
using System.Threading;
using Quarivex.lib.log;

namespace Quarivex.lib.lib2ch {
    /// <summary>
    /// スレッドの情報
    /// </summary>
    [Serializable()]
    public class ThreadInfo {
        public Board2chType boardType { get; set; }
        /// <summary>
        /// Splits a dat line "name&lt;&gt;mail&lt;&gt;date ID:id BE:be&lt;&gt;body&lt;&gt;title";
        /// dateStr runs to the last hh:mm:ss plus any ".dd" parts, and id is lazy. E.g. the date
        /// field "2004/01/01 12:34:56.78 ID:abc" gives dateStr "2004/01/01 12:34:56.78" and id
        /// "abc". Extra "&lt;&gt;" separators in a line are absorbed into the name.
        /// </summary>
        private const string CONTENTS_PATTERN_LIST = "(?<articleName>.*)<>(?<mail>.*)<>(?<dateStr>.*\\s*\\d\\d:\\d\\d:\\d\\d(\\.\\d\\d)*)\\s?(ID:)?(?<id>.*?)(\\sBE:(?<beId>.*))?<>(?<contents>.*)<>(?<threadTitle>.*)";
        [NonSerialized]
        private static Regex regex_contents = new Regex(CONTENTS_PATTERN_LIST);
        private const string NINPOU_MESSAGE = "忍法帖を作成しています。２分後に再度書き込んでください。";
        private const string ERROR_HEADER = "ＥＲＲＯＲ -";
        private const string ERROR_HEADER2 = "ＥＲＲＯＲ：";
        /// <summary>
        /// Reading instance, created lazily and then reused so that its ETag and range carry over
        /// between getArticleInfoList calls; not serialized.
        /// </summary>
        [NonSerialized]
        private HttpUtils httpUtils;

        /// <summary>
        /// Separate posting instance, so the hidden form field from a confirm page stays with posts
        /// and apart from the reading state.
        /// </summary>
        [NonSerialized]
        private HttpUtils writeHttp;

        /// <summary>
        /// Board directory name sent as the "bbs" form field; set by getThreadDatUrl or getBbsName.
        /// </summary>
        private string bbsName;
        /// <summary>
        /// Referer for posts, set only by getBbsName.
        /// </summary>
        private string refererUrl;
        

        /// <summary>
        /// Copies the list entry's fields; threadUrl stays null, so reads and posts use boardInfo's
        /// URL.
        /// </summary>
        public ThreadInfo(ThreadListInfo listInfo) {
            this.datFile = listInfo.datFile;
            this.threadTitle = listInfo.threadTitle;
            this.count = listInfo.count;
            this.boardInfo = listInfo.boardInfo;
            this.boardType = listInfo.boardType;
            this.logger = null;
            this.currentNo = 0;
        }
        //	2ちゃんねる以外での掲示板に対応するため、URLをセットするように変更
        public string threadUrl { get; set; }
        /// <summary>
        /// Running article number: each matched line adds one, and the count continues across
        /// getArticleInfoList and loadFile calls, so a tail fetch numbers its lines after those
        /// already read.
        /// </summary>
        private int currentNo;
        [NonSerialized]
        public Logger logger = null;

        public Board2chInfo boardInfo { get; set; }

        /// <summary>
        /// アスキー名
        /// </summary>
        public String datFile { get; set; }
        /// <summary>
        /// スレタイトル
        /// </summary>
        public String threadTitle { get; set; }
        /// <summary>
        /// スレ内の書き込み件数
        /// </summary>
        public int count { get; set; }
        /// <summary>
        /// エラーメッセージ
        /// </summary>
        public string ErrorMessage { get; private set; }

        /// <summary>
        /// Copied from the reading HttpUtils after each fetch.
        /// </summary>
        public bool datOut { get; set; }

        /**
         * スレッド情報を取得出来るだけの情報が入った ArticleiInfo の List を返す。
         */
        public List<ArticleInfo> getArticleInfoList() {
            // With a board the URL is boardUrl + "dat/" + datFile. Repeated calls reuse the
            // reading HttpUtils, so each returns only the lines added since the previous call, and
            // a 304 or any failure yields an empty list.
            String url_temp = null;
            if (this.boardInfo != null) {
                url_temp = this.boardInfo.boardUrl + "dat/" + this.datFile;
            } else {
                // スレッドURLから実際のスレッドを取得する
                url_temp = getThreadDatUrl(this.threadUrl);
            }

            createHttpUtils();
            string responseText = httpUtils.HttpGetResList(url_temp);
            this.datOut = httpUtils.datOut;

            if (responseText != null) {
                responseText = responseText.Trim();

                if (this.logger != null) {
                    this.logger.info(responseText);
                }
            }
            List<ArticleInfo> ret = createArticleInfoList(responseText);

            return ret;
        }


        /**
         * 書き込んだ文字列からスレッド情報を取得出来るだけの情報が入った ArticleiInfo の List を返す。
         */
        private List<ArticleInfo> createArticleInfoList(string responseText) {
            // Splits on '\n' and parses each line; lines that do not match are skipped and not
            // numbered. Only the first matched line of this call is asked for a title, and that
            // title replaces threadTitle only when threadTitle is null or empty.
            String alertLine = "";
            bool readTitle = true;
            List<ArticleInfo> ret = new List<ArticleInfo>();

            if (responseText == null || responseText.Length == 0) {
                return ret;
            }

            string[] lines = responseText.Split('\n');		// スレッド情報を表示させる。です。
            foreach (string line in lines) {
                Match m = regex_contents.Match(line);
                if (m.Success) {
                    this.currentNo++;
                    ArticleInfo article = new ArticleInfo(this);
                    article.no = this.currentNo;

                    article.articleName = m.Groups["articleName"].ToString();
                    article.mail = m.Groups["mail"].ToString();
                    article.dateStr = m.Groups["dateStr"].ToString();
                    article.id = m.Groups["id"].ToString();
                    article.beId = m.Groups["beId"].ToString();
                    article.contents = m.Groups["contents"].ToString();
                    article.boardType = this.boardType;

                   

                    if (readTitle) {
                        string titleTemp = m.Groups["threadTitle"].ToString();
                        if (this.threadTitle == null || this.threadTitle.Length == 0) {
                            this.threadTitle = titleTemp;
                        }
                        readTitle = false;
                    }

                    ret.Add(article);
                } else {
                    if (alertLine.Length > 0) {
                        alertLine += "\n";
                    }
                    alertLine += line;
                }
            }

            return ret;
        }
        /// <summary>
        /// ファイルの読み込み
        /// </summary>
        /// <param name="fileName"></param>
        public List<ArticleInfo> loadFile(String fileName) {
            // Reads the file as UTF-8 and parses it like a download, continuing currentNo; unlike
            // the download path, the text is not trimmed.
            System.IO.StreamReader sr = new System.IO.StreamReader(fileName,System.Text.Encoding.UTF8);
            String responseText = sr.ReadToEnd();
            sr.Close();
            return this.createArticleInfoList(responseText);
        }

        /// <summary>
        /// E.g. title "abc" with count 12 gives "abc(12)".
        /// </summary>
        public override string ToString() {
            StringBuilder sb = new StringBuilder();
            sb.Append(this.threadTitle);
            sb.Append("(").Append(this.count).Append(")");
            return sb.ToString();
        }

        private void createHttpUtils() {
            // Created once; later calls keep the same instance and its state.
            if (this.httpUtils == null) {
                this.httpUtils = new HttpUtils(this.boardType);
                this.httpUtils.docEncode = Encoding.GetEncoding("shift_jis");
            }
        }

        private void createWriteHttpUtils() {
            if (this.writeHttp == null) {
                this.writeHttp = new HttpUtils(this.boardType);
                this.writeHttp.docEncode = Encoding.GetEncoding("shift_jis");
            }
        }

        private string createRefererUrl() {
            StringBuilder refererSB = new StringBuilder();
            refererSB.Append(this.boardInfo.boardUrl);
            return refererSB.ToString();
        }

        //<summary>
        //	http://pc5.2ch.net/test/read.cgi/site/1103703534/l50
        //	http://pc5.2ch.net/test/read.cgi/livejupiter/1051885961/l50
        //	http://pc5.2ch.net/test/read.cgi/site/1027649211/l50
        //	http://pc5.2ch.net/test/read.cgi/site/1008938947/l50
        //	http://pc5.2ch.net/test/read.cgi/site/996763827/n101-  
        //	http://pc5.2ch.net/test/read.cgi/site/996763827/
        //	http://pc5.2ch.net/test/read.cgi/site/1052722010/l50
        //	http://pc5.2ch.net/test/read.cgi/site/1015068071/l50
        //	http://www2.2ch.net/test/read.cgi/mac/1034012899/l50
        //	http://www2.2ch.net/test/read.cgi/smoke/1103786078/l50
        //	http://www2.2ch.net/test/read.cgi/piza/1107045593/l50
        //	http://www2.2ch.net/test/read.cgi/news4jptop/1052900764/l50
        //</summary>
        private string getThreadDatUrl(string threadUrl) {
            StringBuilder sb = new StringBuilder();
            //	_URLを適正化.
            Uri uri = new Uri(threadUrl);

            sb.Append("http://").Append(uri.Host).Append("/");
            string abUrl = uri.AbsolutePath;

            int findIndex = abUrl.IndexOf("read.cgi/");
            if (findIndex == -1) {
                return null;
            }
            //	スレッドの情報を作る
            abUrl = abUrl.Substring(findIndex + 9);

            findIndex = abUrl.IndexOf("/");

            if (findIndex == -1) {
                return null;
            }

            string bbsDir = abUrl.Substring(0, findIndex);

            this.bbsName = bbsDir;
            sb.Append(bbsDir).Append("/dat/");

            abUrl = abUrl.Substring(findIndex + 1);
            findIndex = abUrl.IndexOf("/");
            // With no further '/', as in ".../site/996763827", the whole rest is taken as the
            // thread number.
            if (findIndex == -1) {
                //	_不要文字を取り除く(_最後の"/"だけでいいかな?)
                sb.Append(abUrl).Append(".dat");
                this.datFile = abUrl + ".dat";
            } else {
                //	_不要文字を取り除く(_最後の"/"だけでいいかな?)
                string threadNo = abUrl.Substring(0, findIndex);
                this.datFile = threadNo + ".dat";
                sb.Append(threadNo).Append(".dat");
            }

            return sb.ToString();
        }
        private string writeUrlString() {
            Uri bbsDir = null;

            StringBuilder urlSb = new StringBuilder();
            //	板URI or スレURI のHOST名を探す
            if (this.boardInfo != null) {
                bbsDir = new Uri(this.boardInfo.boardUrl);
            } else {
                bbsDir = new Uri(this.threadUrl);
            }
            urlSb.Append("http://").Append(bbsDir.Host);
            urlSb.Append("/test/bbs.cgi");
            return urlSb.ToString();
        }


        /// <summary>
        /// スレに情報を書き込む。
        /// </summary>
        /// <param name="title">タイトル</param>
        /// <param name="mail">Ｅメール</param>
        /// <param name="content">内容</param>
        /// <returns>HttpWebRequestのrecievedCharsetを参照すること</returns>
        public int write(String title, String mail, String content, long time) {
            // Posts once with the normal submit label. If the reply is a confirm page, it waits
            // five seconds and posts again with the accepting label through the same writeHttp,
            // which now appends the confirm page's hidden field. When a second post is made, its
            // status is the one returned.
            this.createWriteHttpUtils();

            String resStr;
            String url = this.writeUrlString();
            // createPostParams must run before refererUrl is read on the next line, because on the
            // first post it is what fills refererUrl.
            Hashtable args = this.createPostParams(title, mail, content, time, "書き込む");
            int status = writeHttp.writeContent(url, args, this.refererUrl, out resStr);
            if (status == HttpUtils.WRITE_CONFIRM) {
                args = this.createPostParams(title, mail, content, time, "上記全てを承諾して書き込む");
                Thread.Sleep(5000);	// 安定的に動かす為にとりあえず。
                status = writeHttp.writeContent(url, args, this.refererUrl, out resStr);
            }
            if (status == HttpUtils.WRITE_NINPOU) {
                this.ErrorMessage = NINPOU_MESSAGE;
            } else if (status == HttpUtils.WRITE_ERROR) {
                // The error text runs from the first header found to just before the next '<'; if
                // neither header appears, ErrorMessage is left as it was.
                int index = resStr.IndexOf(ERROR_HEADER);
                if (index == -1) {
                    index = resStr.IndexOf(ERROR_HEADER2);
                }
                if (index != -1) {
                    string errSubStr = resStr.Substring(index);
                    index = errSubStr.IndexOf("<");
                    if (index != -1) {
                        errSubStr = errSubStr.Substring(0, index);
                    }
                    this.ErrorMessage = errSubStr;
                }
            }

            return status;
        }

        /// <summary>
        /// getBbsName runs while bbsName or refererUrl is still unset (getThreadDatUrl sets only
        /// bbsName), and it sets both.
        /// </summary>
        public Hashtable createPostParams(String title, String mail, String content, long time, String submit) {

            // datFile must be set, and "key" is datFile with ".dat" removed, e.g. "1103703534.dat"
            // gives "1103703534". The title argument is sent as the FROM field.
            Hashtable postParams = new Hashtable();

            if (this.bbsName == null || this.refererUrl == null) {
                getBbsName();
            }
            postParams.Add("bbs", this.bbsName);
            postParams.Add("key", this.datFile.Replace(".dat", ""));
            postParams.Add("time", time.ToString());
            postParams.Add("FROM", title);
            postParams.Add("mail", mail);
            postParams.Add("MESSAGE", content);
            postParams.Add("submit", submit);

            return postParams;
        }

        private void getBbsName() {
            string abUrl = null;
            if (this.boardInfo != null) {
                Uri uri = new Uri(this.boardInfo.boardUrl);
                abUrl = uri.AbsolutePath;
                this.bbsName = abUrl.Replace("/", "");

                StringBuilder sb = new StringBuilder();
                sb.Append("http://").Append(uri.Host).Append("/test/read.cgi/");
                String datName = this.datFile.Replace(".dat", "");
                sb.Append(this.bbsName).Append("/").Append(datName).Append("/");
                this.refererUrl = sb.ToString();
            } else {
                Uri uri = new Uri(this.threadUrl);
                abUrl = uri.AbsolutePath;

                int findIndex = abUrl.IndexOf("read.cgi/");
                if (findIndex == -1) {
                    return;
                }
                //	スレッドの情報を作る
                abUrl = abUrl.Substring(findIndex + 9);

                findIndex = abUrl.IndexOf("/");
                if (findIndex == -1) {
                    return;
                }

                String bbsDir = abUrl.Substring(0, findIndex);

                this.bbsName = bbsDir;

                abUrl = abUrl.Substring(findIndex + 1);
                findIndex = abUrl.IndexOf("/");
                if (findIndex == -1) {
                    //	_不要文字を取り除く(_最後の"/"だけでいいかな?)
                    this.datFile = abUrl + ".dat";
                } else {
                    //	_不要文字を取り除く(_最後の"/"だけでいいかな?)
                    string threadNo = abUrl.Substring(0, findIndex);
                    this.datFile = threadNo + ".dat";
                }

                //	リファラの対応
                findIndex = this.threadUrl.LastIndexOf("/l50");
                if (findIndex != -1) {
                    this.refererUrl = this.threadUrl.Substring(0, this.threadUrl.Length - 3);
                } else {
                    this.refererUrl = this.threadUrl;
                }
            }
        }
    }
}
