/*
 * Holds the overlay's user settings as a tree of [Serializable] objects. The root keeps font,
 * comment, save and version values and owns one Option2ch per board type, plus OptionTwitter,
 * OptionRealive, OptionNico and GraphViewOption. Constructors put in the defaults. The clone
 * methods copy values onto a freshly constructed instance and clone nested objects instead of
 * sharing them, so a copy can be edited without touching the source. option2ch looks up board
 * settings by Board2chType, and GraphViewOption.isModified tells whether two graph settings
 * differ.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;

using Quarivex.lib.lib2ch;

namespace DalvoDex.overlay.data
{
	/// <summary>
	/// 設定情報
	/// </summary>
    [Serializable]
    public class OverlayOptionInfo
    {
		private const string option_file = "overlayoption.xml";
		
        public const string default_commentpath = "\\liveComment";
        /// <summary>
        /// Holds the same number as the literal 5000 that the OptionTwitter and Option2ch
        /// constructors write themselves, so changing this constant alone does not change those
        /// defaults.
        /// </summary>
        private const int default_twitter_interval = 5000;
        
        /// <summary>
		/// 現バージョン
		/// </summary>
		private static readonly decimal current_version = 4;

        /// <summary>
        /// Text form of current_version. The constructor sets fileVersion to the literal 4 instead
        /// of reading either constant, so a version change has to touch all three.
        /// </summary>
        private const string current_version_str = "4.0";

        /// <summary>
        /// さかのぼりスレッドの再生時間のデフォルト (分)
        /// </summary>
        public static readonly decimal defalutUpdownViewTime = 2.5M;

        /// <summary>
        /// 新着スレッドが見つからなかった場合
        /// </summary>
        public const string threadselect_newest = "newest";

        /// <summary>
        /// 既出のスレから逆順で視聴
        /// </summary>
        public const string threadselect_oldest = "oldest";

		/// <summary>
		/// コメント最大のスレ
		/// </summary>
		public const string threadselect_most = "most";

		/// <summary>
		/// コメント最小のスレ
		/// </summary>
		public const string threadselect_fewest = "fewest";

        /// <summary>
		/// 小サイズのフォント
		/// </summary>
        public string smallFont { get; set; }
        /// <summary>
        /// 小サイズのフォントのサイズ
        /// </summary>
        public decimal smallSize { get; set; }
        
        /// <summary>
        /// 中サイズのフォント
        /// </summary>
        public string normalFont { get; set; }
        /// <summary>
        /// 中サイズのフォントのサイズ
        /// </summary>
        public decimal normalSize { get; set; }

        /// <summary>
		/// 大サイズのフォント
		/// </summary>
        public string largeFont { get; set; }
        /// <summary>
		/// 大サイズのフォントのサイズ
		/// </summary>
        public decimal largeSize { get; set; }
       
        /// <summary>
		/// コメントの色
		/// </summary>
        public string commentColor { get; set; }

        /// <summary>
        /// コメントに影が付いているかどうか
        /// </summary>
        public bool commentShadow { get; set; }
		/// <summary>
		/// コメントのスピード
		/// </summary>
		public decimal commentSpeed { get; set; }
		
		/// <summary>
		/// コメント自動保存
		/// </summary>
		public bool commentAutoSave { get; set; }
		
		/// <summary>
		/// コメントの保存先
		/// </summary>
		public string commentPath { get; set; }
		
		/// <summary>
        /// コメントの自動消去
        /// </summary>
		public bool commentAutoDelete { get; set; }

		
		/// <summary>
		/// 設定値のバージョン
		/// </summary>
		public decimal fileVersion { get; set; }
		
		/// <summary>
		/// 2ch.netの情報
		/// </summary>
		public Option2ch option2chnet { get; set; }
		
		/// <summary>
		/// 2ch.scの情報
		/// </summary>
		public Option2ch option2chsc { get; set; }
		
		/// <summary>
		/// open2chの情報
		/// </summary>
        public Option2ch optionOpen2ch { get; set; }

        /// <summary>
        /// twitterの情報
        /// </summary>
        public OptionTwitter twitter { get; set; }
        
        /// <summary>
        /// Created by the constructor and cloned by Clone without a null check, so it must not be
        /// null when Clone runs.
        /// </summary>
        public OptionRealive realive { get; set; }

        /// <summary>
        /// ニコ生アカウント情報
        /// </summary>
        public OptionNico optionNico { get; set; }

		/// <summary>
		/// さかのぼりスレッドの再生時間 (分)
		/// </summary>
		public decimal upDownViewTime { get; set; }

        /// <summary>
        /// グラフビューの設定
        /// </summary>
        public GraphViewOption graphViewOption { get; set; }

		/// <summary>
		/// Sets every default so a new object is usable on its own: font sizes 12, 20 and 28, auto
		/// save and auto delete off, and board settings for open and sc only.
		/// </summary>
		public OverlayOptionInfo()
        {
			this.smallFont = "ＭＳ Ｐゴシック";
			this.smallSize = 12;
			this.normalFont = "ＭＳ Ｐゴシック";
			this.normalSize = 20;
			this.largeFont = "ＭＳ Ｐゴシック";
			this.largeSize = 28;


            this.commentSpeed = 100;
			// Takes the shared 2.5-minute default so the constructor and defalutUpdownViewTime
			// agree.
			this.upDownViewTime = defalutUpdownViewTime;
			this.commentAutoSave = false;
			// commentPath starts null, not default_commentpath, so code reading it has to handle
			// null.
			this.commentPath = null;
            this.commentAutoDelete = false;

			// option2chnet stays null by default, so option2ch(Board2chType.net) returns null
			// until something assigns it.
			this.option2chnet = null;
			this.optionOpen2ch = new Option2ch();
            // Option2ch defaults to the net board type, so open and sc are set here to match the
            // property each object lives in.
            this.optionOpen2ch.boardType = Board2chType.open;

            this.option2chsc = new Option2ch();
            this.option2chsc.boardType = Board2chType.sc;
            this.twitter = new OptionTwitter();

            this.optionNico = new OptionNico();

            this.realive = new OptionRealive();

			this.fileVersion = 4;

            this.commentColor = "white";
            this.commentShadow = false;

            this.graphViewOption = new GraphViewOption();
		}

        /// <summary>
        /// Starts from a default instance and overwrites every property. A setting left out here
        /// would fall back to its constructor default in the copy.
        /// </summary>
        public OverlayOptionInfo Clone()
        {
            OverlayOptionInfo clon = new OverlayOptionInfo();
            clon.commentAutoSave = this.commentAutoSave;
            clon.commentColor = this.commentColor;
            clon.commentShadow = this.commentShadow;
            clon.commentPath = this.commentPath;
            clon.commentSpeed = this.commentSpeed;
            clon.commentAutoDelete = this.commentAutoDelete;
            clon.fileVersion = this.fileVersion;
            clon.largeFont = this.largeFont;
            clon.largeSize= this.largeSize;
            clon.normalFont = this.normalFont;
            clon.normalSize = this.normalSize;

            // A null option2chnet stays null in the copy. A null option2chsc or optionOpen2ch is
            // instead replaced by the fresh default object the new instance already holds, for
            // example a default sc board.
            if (this.option2chnet != null)
            {
                clon.option2chnet = this.option2chnet.Clone();
            }
            if (this.option2chsc != null)
            {
                clon.option2chsc = this.option2chsc.Clone();
            }
            if (this.optionOpen2ch != null)
            {
                clon.optionOpen2ch = this.optionOpen2ch.Clone();
            }

            // realive, twitter, optionNico and graphViewOption are cloned without null checks, so
            // any of them being null throws NullReferenceException here.
            clon.realive = this.realive.Clone();

            clon.smallFont = this.smallFont;
            clon.smallSize = this.smallSize;
            clon.commentAutoSave = this.commentAutoSave;
            clon.twitter = this.twitter.Clone();
            clon.optionNico = this.optionNico.clone();

            clon.graphViewOption = this.graphViewOption.clone();
            clon.upDownViewTime = this.upDownViewTime;
            return clon;
        }

        /// <summary>
        /// Returns the stored object, not a copy, so changes made through the result alter this
        /// instance. Unlisted enum values reach default and return null, as does net while
        /// option2chnet is unset.
        /// </summary>
        public Option2ch option2ch(Board2chType boardType)
        {
            Option2ch op = null;
            switch (boardType)
            {
                case Board2chType.net:
                    op = this.option2chnet;
                    break;
                case Board2chType.open:
                    op = this.optionOpen2ch;
                    break;
                case Board2chType.sc:
                    op = this.option2chsc;
                    break;
                default:
                    break;
            }

            return op;
        }
    }

	/// <summary>
	/// Settings for one board source, kept once per Board2chType in OverlayOptionInfo; boardType
	/// records which one.
	/// </summary>
	[Serializable]
	public class Option2ch
    {
		/// <summary>
		/// ビューの位置
		/// </summary>
		public int nextListViewPos { get; set; }
		
		/// <summary>
		/// 2ch タイムラインの再取得時間間隔
		/// </summary>
		public int TimeLineInterval { get; set; }
		
		/// <summary>
		/// 2ch タイムラインの取得件数 0は最大
		/// </summary>
		public int TimeLineRange { get; set; }
		
		/// <summary>
		/// 板選択
		/// </summary>
		public bool viewSelectBoard { get; set; }
		/// <summary>
		/// 板選択リスト
		/// </summary>
        public List<Board2chInfo> selectList { get; set; }
        
        /// <summary>
		/// 次スレが見つからなかった時の動作モード
		/// </summary>
		public AutoThreadSelectMode autoThreadSelectMode { get; set; }

        /// <summary>
        /// 板の種類
        /// </summary>
        public Board2chType boardType { get; set;}

        /// <summary>
        /// Defaults are list view position 900, refresh interval 5000, range 0 and board selection
        /// off with an empty list. The type is net, which OverlayOptionInfo overrides for open and
        /// sc.
        /// </summary>
        public Option2ch()
        {
			this.nextListViewPos = 900;
			this.TimeLineInterval = 5000;
			this.TimeLineRange = 0;
			this.viewSelectBoard = false;
            this.selectList = new List<Board2chInfo>();
            this.autoThreadSelectMode = AutoThreadSelectMode.none;
            this.boardType = Board2chType.net;
        }

        /// <summary>
        /// Builds on a default instance, so clon.selectList starts as a new empty list and is never
        /// shared with the source.
        /// </summary>
        public Option2ch Clone()
        {
            Option2ch clon = new Option2ch();
            clon.nextListViewPos = this.nextListViewPos;
            clon.TimeLineInterval = this.TimeLineInterval;
            clon.TimeLineRange = this.TimeLineRange;
            clon.viewSelectBoard = this.viewSelectBoard;
            // Boards are copied only while viewSelectBoard is true. A source with selection off
            // and three saved boards yields a copy with an empty selectList.
            if (this.viewSelectBoard)
            {
                foreach (var item in this.selectList)
                {
                    Board2chInfo b = item.clone();
                    clon.selectList.Add(b);
                }
            }

            clon.autoThreadSelectMode = this.autoThreadSelectMode;
            clon.boardType = this.boardType;
            return clon;
        }
	}
    /// <summary>
    /// Token pair plus polling settings. The tokens start null until assigned, and Clone copies all
    /// four values onto a new instance.
    /// </summary>
    [Serializable]
    public class OptionTwitter
    {
        /// <summary>
        /// アプリの認証トークン
        /// </summary>
        public string accessToken { get; set; }
        /// <summary>
        /// アプリの認証秘密トークン
        /// </summary>
        public string accessTokenSecret { get; set; }
        /// <summary>
        /// twitterのつぶやきを取得する間隔の時間
        /// </summary>
        public int TimeLineInterval { get; set; }
        /// <summary>
        /// twitterのつぶやきの取得件数の最大数。0にすると最大。
        /// </summary>
        public int TimeLineRange { get; set; }

        public OptionTwitter()
        {
            this.accessToken = null;
            this.accessTokenSecret = null;
            this.TimeLineInterval = 5000;
            this.TimeLineRange = 0;
        }

        public OptionTwitter Clone()
        {
            OptionTwitter clon = new OptionTwitter();
            clon.accessToken = this.accessToken;
            clon.accessTokenSecret = this.accessTokenSecret;
            clon.TimeLineInterval = this.TimeLineInterval;
            clon.TimeLineRange = this.TimeLineRange;
            return clon;
        }
    }
    /// <summary>
    /// Holds the path, size, countdown, list limit and AA filter settings; the constructor fills
    /// them in and Clone copies them all.
    /// </summary>
    [Serializable]
    public class OptionRealive
    {
        /// <summary>
        /// コメントログAPI用の保存先
        /// </summary>
        public string LiveCommentPath { get; set; }

        /// <summary>
        /// 保存先の最大ファイルサイズ(MB) デフォルトでは10MB
        /// </summary>
        public int LiveCommentFileSize { get; set; }

        /// <summary>
        /// カウントダウンタイマーの時間設定
        /// </summary>
        public int CountDownInterval { get; set; }

        /// <summary>
        /// コメント欄(ListBox)に格納する最近n個のコメント
        /// </summary>
        public int CommentListboxLimit { get; set; }

        /// <summary>
        /// ASCII以外の文字を含むコメントのみ非表示
        /// </summary>
        public bool NotVisibleAAFlag { get; set; }

        public string AAChars { get; set; }

        public int LeastAACharCount { get; set; }

        /// <summary>
        /// Path and AAChars start as empty strings, not null, unlike commentPath and the token
        /// strings elsewhere in this file.
        /// </summary>
        public OptionRealive()
        {
            this.LiveCommentPath = "";
            this.LiveCommentFileSize = 10;
            this.CountDownInterval = 60;
            this.CommentListboxLimit = 1000;
            this.NotVisibleAAFlag = false;
            this.AAChars = "";
            this.LeastAACharCount = 10;
        }

        /// <summary>
        /// Copies all seven properties through an object initializer. A new property must be added
        /// here too, or the copy will carry its constructor default.
        /// </summary>
        public OptionRealive Clone()
        {
            return new OptionRealive
            {
                CommentListboxLimit = this.CommentListboxLimit,
                CountDownInterval = this.CountDownInterval,
                LeastAACharCount = this.LeastAACharCount,
                LiveCommentFileSize = this.LiveCommentFileSize,
                LiveCommentPath = this.LiveCommentPath,
                NotVisibleAAFlag = this.NotVisibleAAFlag,
                AAChars = this.AAChars
            };
        }
    }


    /// <summary>
    /// Login pair copied by clone. The class has no constructor, so both values start null.
    /// </summary>
    [Serializable]
    public class OptionNico
    {
        /// <summary>
		/// ユーザアカウント
		/// </summary>
        public string loginMailAddress { get; set; }
        /// <summary>
		/// ユーザパスワード
		/// </summary>
        public string password { get; set; }

        public OptionNico clone()
        {
            return new OptionNico()
            {
                loginMailAddress = this.loginMailAddress,
                password = this.password
            };
        }
    }

    /// <summary>
    /// Graph display settings whose defaults come from the constants below. The constructor, clone
    /// and isModified each cover all twelve instance properties, so a new property has to be added
    /// to all three.
    /// </summary>
    [Serializable]
    public class GraphViewOption
    {
        /// <summary>
        /// コメントモードの棒グラフの色
        /// </summary>
        public const string defaultCommentGraphColor = "blue";

        /// <summary>
        /// 2chモードのグラフの色
        /// </summary>
        public const string defaultTimeLineColor = "red";


        /// <summary>
        /// 最大数モードのグラフの色
        /// </summary>
        public const string defaultSumGraphColor = "green";

        /// <summary>
        /// リアルタイムモードの時のグラフの間隔
        /// </summary>
        public const int defaultLiveGraphViewRange = 10;

        /// <summary>
        /// コメントモードの棒グラフを使用するかどうか
        /// </summary>
        public const bool defaultIsTimeLine = true;

        /// <summary>
        /// 2chモードのグラフを使用するかどうか
        /// </summary>
        public const bool defaultIsSumGraph = false;

        public static readonly decimal defaultGraphViewInterval = 5.0M;

        public const string viewmode_realtime = "realtime";
        public const string viewmode_all = "all";

        /// <summary>
        /// 実況のコメント数を示した棒グラフの色
        /// </summary>
        public string commentGraphColor { get; set;}
        /// <summary>
        /// 実況のコメント数を示した棒グラフ(2chコメント型)を使用するかどうか
        /// </summary>
        public bool isTimeLine { get; set; }
        /// <summary>
        /// 2chモードのグラフの色
        /// </summary>
        public string timeLineColor { get; set; }
        /// <summary>
        /// 2chモードのグラフを使用するかどうか
        /// </summary>
        public bool isSumGraph { get; set; }
        /// <summary>
        /// 2chの最大数モードのグラフの色
        /// </summary>
        public string sumGraphColor { get; set; }
        /// <summary>
        /// 実況リアルタイムモードの時のグラフの間隔
        /// </summary>
        public int liveGraphViewRange { get; set; }
        /// <summary>
        /// ビュー形式
        /// </summary>
        public LiveChartViewEnum chartViewMode { get; set; }
        /// <summary>
        /// グラフの更新間隔
        /// </summary>
        public decimal graphViewInterval { get; set; }

        /// <summary>
        /// Position and size values, all 0 by default; within this class they are only copied by
        /// clone and compared by isModified.
        /// </summary>
        public int left { get; set; }
        public int top { get; set; }
        public int width { get; set; }
        public int height { get; set; }

        public GraphViewOption()
        {
            this.commentGraphColor = defaultCommentGraphColor;
            this.isTimeLine = defaultIsTimeLine;
            this.timeLineColor = defaultTimeLineColor;
            this.isSumGraph = defaultIsSumGraph;
            this.sumGraphColor = defaultSumGraphColor;
            liveGraphViewRange = defaultLiveGraphViewRange;
            this.chartViewMode = LiveChartViewEnum.realtime;
            this.graphViewInterval = defaultGraphViewInterval;
            this.height = 0;
            this.left = 0;
            this.top = 0;
            this.width = 0;
        }

        /// <summary>
        /// Copies the twelve instance properties onto a new object, so isModified against the
        /// original returns false right after cloning.
        /// </summary>
        public GraphViewOption clone()
        {
            return new GraphViewOption
            {
                commentGraphColor = this.commentGraphColor,
                isSumGraph = this.isSumGraph,
                isTimeLine = this.isTimeLine,
                sumGraphColor = this.sumGraphColor,
                timeLineColor = this.timeLineColor,
                liveGraphViewRange = this.liveGraphViewRange,
                chartViewMode = this.chartViewMode,
                graphViewInterval = this.graphViewInterval,
                left = this.left,
                top = this.top,
                width=this.width,
                height=this.height
            };
        }

        /// <summary>
        /// Compares this against another instance property by property and returns true at the
        /// first difference, or false if all twelve match. Strings and decimals compare by value,
        /// so 5.0M equals 5M, and a null argument throws. Example: two instances differing only in
        /// width, 0 against 640, pass ten checks and return true at the width check.
        /// </summary>
        public bool isModified(GraphViewOption graphViewOption)
        {
            if (this.commentGraphColor != graphViewOption.commentGraphColor)
            {   
                return true;
            }

            if (graphViewOption.isSumGraph != this.isSumGraph)
            {
                return true;
            }

            if (graphViewOption.isTimeLine != this.isTimeLine)
            {
                return true;
            }

            if (graphViewOption.sumGraphColor != this.sumGraphColor)
            {
                return true;
            }
            if (graphViewOption.timeLineColor != this.timeLineColor)
            {
                return true;
            }
            if (graphViewOption.liveGraphViewRange != this.liveGraphViewRange)
            {
                return true;
            }
            if (graphViewOption.chartViewMode != this.chartViewMode)
            {
                return true;
            }
            if (graphViewOption.graphViewInterval != this.graphViewInterval)
            {
                return true;
            }
            if (graphViewOption.left != this.left)
            {
                return true;
            }

            if (graphViewOption.top != this.top)
            {
                return true;
            }
            if (graphViewOption.width != this.width)
            {
                return true;
            }
            if (graphViewOption.height != this.height)
            {
                return true;
            }
            return false;
        }
    }
}
