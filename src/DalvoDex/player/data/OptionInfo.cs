/*
 * Holds the player's option settings and moves them between this object and an XML option file in
 * the startup directory. loadFromFile reads the file one node at a time and keeps one boolean per
 * section, so a child element is accepted only inside its parent section. Each attribute it reads
 * is checked, and a bad value either falls back to a default or throws an exception with a
 * numbered code. FileSave writes the same element tree back in version 6.0 form, so every file it
 * produces is read again through the loader's 6.0 branches. The share code, trial code, trial
 * parameter and trial date are checked together after loading and created on demand while saving,
 * and copy takes every setting from another instance but analyses the share code again only when
 * it has changed.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Security.Cryptography;
using System.Xml;
using System.IO;
using System.Drawing;
using System.Windows.Forms;

using DalvoDex.player.utils;
using evrolin.shareware;
using evrolin.shareware.data;
using DalvoDex.overlay.data;

namespace DalvoDex.player.data
{
    /// <summary>
    /// プレイヤーのオプション情報
    /// </summary>
    [Serializable]
    public class OptionInfo
    {
        /// <summary>
        /// Highest option file version the loader accepts, and the version a new instance starts
        /// with. A file whose version parses above 6.0 is rejected, and a version below it selects
        /// the older account attribute layout.
        /// </summary>
        static readonly decimal current_version_decimal = 6.0M;
        /// <summary>
        /// Version assumed when the root element has no version attribute. Such files take the
        /// pre-6.0 account branch and skip every check gated on trialcode_version.
        /// </summary>
        static readonly decimal current_version_decimal_2 = 2.0M;

        /// <summary>
        /// Default time for top and bottom comments. The constructor uses it, and the loader falls
        /// back to it whenever a stored time is outside 1.0 to 10.0.
        /// </summary>
        static readonly decimal defalutUpdownViewTime = 2.5M;

        /// <summary>
        /// From this file version on, the loader requires trial data unless a share code was read.
        /// A missing trialcode or trialparam throws Code121 or Code122, and having neither an
        /// analysed share code nor a trial code after reading throws Code999.
        /// </summary>
        static readonly decimal trialcode_version = 5.2M;

        // ニコニコアカウント情報
        public NicoOption nicoOption { get; set; }

        // 小フォント
        public string smallFont { get; set; }

        // 小サイズ
        public decimal smallSize { get; set; }

        // 通常フォント
        public string normalFont { get; set; }

        // 通常サイズ
        public decimal normalSize { get; set; }

        // 大フォント
        public string largeFont { get; set; }

        // 大サイズ
        public decimal largeSize { get; set; }

        // コメント表示文字色
        public string commentColor { get; set; }

        // コメント表示文字影付
        public bool commentShadow { get; set; }

        // コメント表示速度
        public decimal commentSpeed { get; set; }

        // 上下コメント表示時間
        public decimal upDownViewTime { get; set; }

        // コメント情報を保存するかどうか
        public bool commentAutoSave { get; set; }

        // コメント情報を保存するパスの設定
        public string commentPath { get; set; }

        // コメントファイルが無い場合、コメント情報を削除するか
        public bool commentAutoDelete { get; set; }

        // オプションファイルのバージョン
        public decimal FileVersion { get; set; }

        /// <summary>
        /// Filled from the OverlayOption and AsciiArtView elements; its two paths are read and
        /// written only while the overlay is enabled.
        /// </summary>
        public OverlayOption overlayOption { get; set; }

        /// <summary>
        /// Filled from three elements inside GraphViewOption, and each stored color must pass
        /// DalvoDexUtils.checkColor.
        /// </summary>
        public GraphViewOption graphViewOption { get; set; }

        // シェアウェアのコードワード
        public string shareCode { get; set; }

        /// <summary>
        /// Left out when this [Serializable] class is serialized, so a deserialized instance has it
        /// null. loadFromFile, copy and FileSave rebuild it from shareCode through
        /// ShareCodeUtils.shareCodeAnalyze.
        /// </summary>
        [NonSerialized]
        public AnalyzeInfo shareCodeAnalyze = null;

        /// <summary>
        /// Null means no trial code. FileSave publishes one while it is null, unless a share code
        /// of major version 6 or later is present.
        /// </summary>
        public string trialCode { get; set; }
        /// <summary>
        /// The value -1 means no parameter. A loaded value must be from 10001 to 65535, and
        /// together with trialCode it yields trialDate.
        /// </summary>
        public int trialParam { get; set; }
        /// <summary>
        /// Derived from trialCode and trialParam on load, or set to fourteen days ahead when
        /// FileSave creates a trial code; until then it holds the DateTime default.
        /// </summary>
        public DateTime trialDate { get; set; }

        // コメントファイル(xml)の読み込み種別
        public LoadCommentMode commentMode { get; set; }

        // 過去ログの取得間隔(秒)
        public int loadCommentInterval { get; set; }

        // 最近ログの取得間隔(秒)
        public int recentLoadCommentInterval { get; set; }

        // 御願い開始日
        public DateTime orderStartDate { get; private set; }

        // NGリスト
        public NGCommentList ngList { get; private set; }

        /// <summary>
        /// Both paths come from the Favorite and Group elements inside Environment. The loader
        /// trims them, and FileSave leaves out each element while its path is null.
        /// </summary>
        public string favoritePath { get; set; }
        public string groupPath { get; set; }

        // 強制退去条件設定
        public PenaltyOutOption penaltyOutOption { get; private set; }

        /// <summary>
        /// loadFromFile(), saveToFile and IsOptionFileExist all join this name to the startup path,
        /// so the three address the same file.
        /// </summary>
        const string option_file = "playeroption.xml";
        /// <summary>
        /// FileSave writes this on the root element. It has to stay in step with
        /// current_version_decimal, because a higher value would be rejected on reload and a lower
        /// one would select the old account layout.
        /// </summary>
        const string current_version = "6.0";

        /// <summary>
        /// Attribute values for the LoadComment mode. The loader accepts any other value but then
        /// leaves commentMode unchanged.
        /// </summary>
        const string commentmode_local = "local";
        const string commentmode_portal = "portal";
        /// <summary>
        /// For files older than this version, a successfully analysed share code makes the loader
        /// discard the trial code and parameter it read.
        /// </summary>
        public static readonly decimal multiplayer_version = 6.0M;

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public OptionInfo()
        {
            // These defaults match the loader's fallback values, so an instance used without a
            // file, or loaded from a file that lacks an element, ends with the same settings.
            this.nicoOption = new NicoOption();

            // フォント
            this.smallFont = "ＭＳ Ｐゴシック";
            // The sizes 12, 20 and 28 are the same values loadFromFile puts in when a stored size
            // is outside 8 to 50 or cannot be parsed.
            this.smallSize = 12;
            this.normalFont = "ＭＳ Ｐゴシック";
            this.normalSize = 20;
            this.largeFont = "ＭＳ Ｐゴシック";
            this.largeSize = 28;

            // コメント表示速度
            this.commentSpeed = 100;

            // 上下コメント情報表示時間
            this.upDownViewTime = OptionInfo.defalutUpdownViewTime;

            // コメント情報の取得
            this.commentAutoSave = false;
            // While the path is null, FileSave writes no Download element, even if auto-save is
            // later turned on.
            this.commentPath = null;
            this.commentAutoDelete = false;

            // オプションファイルのバージョン
            this.FileVersion = OptionInfo.current_version_decimal;

            // 文字色
            this.commentColor = "white";

            // 文字影機能
            this.commentShadow = false;

            // 合成表示オプション
            this.overlayOption = new OverlayOption();

            this.graphViewOption = new GraphViewOption();

            // シェアウェア
            this.shareCode = null;
            // Starts with no share code and no analysis. After a load from a file at version 5.2
            // or later, either the analysis or trialCode must be set.
            this.shareCodeAnalyze = null;

            // コメント読み込み方式
            this.commentMode = LoadCommentMode.portal;

            // コメントアクセス間隔
            this.loadCommentInterval = 0;

            // 最近ログのアクセス間隔
            this.recentLoadCommentInterval = 0;

            // A null code with parameter -1 marks a trial that has not been issued yet. The first
            // FileSave creates both, unless a share code of major version 6 or later is set.
            this.trialCode = null;
            this.trialParam = -1;

            // Set to the time of construction. FileSave never writes it and the loader never reads
            // it, so it changes only through copy.
            this.orderStartDate = DateTime.Now;

            // Starts empty. loadFromFile appends NGInfo entries to this list without clearing it
            // first.
            this.ngList = new NGCommentList();

            this.favoritePath = null;
            this.groupPath = null;

            // The loader reuses this instance and creates a new one only if it is null.
            this.penaltyOutOption = new PenaltyOutOption();
        }

        /// <summary>
        /// 自分で情報をコピー
        /// </summary>
        /// <param name="srcInfo"></param>
        public void copy(OptionInfo srcInfo)
        {
            // Assigns each setting from srcInfo in turn. isLoadFile is not taken from srcInfo.
            this.commentAutoDelete = srcInfo.commentAutoDelete;

            this.commentAutoSave = srcInfo.commentAutoSave;
            this.commentColor = srcInfo.commentColor;
            this.commentMode = srcInfo.commentMode;
            this.commentPath = srcInfo.commentPath;
            this.commentShadow = srcInfo.commentShadow;
            this.commentSpeed = srcInfo.commentSpeed;

            this.favoritePath = srcInfo.favoritePath;
            this.FileVersion = srcInfo.FileVersion;
            this.graphViewOption = srcInfo.graphViewOption;
            this.groupPath = srcInfo.groupPath;
            this.largeFont = srcInfo.largeFont;
            this.largeSize = srcInfo.largeSize;
            this.loadCommentInterval = srcInfo.loadCommentInterval;
            this.ngList = srcInfo.ngList;
            this.nicoOption = srcInfo.nicoOption;
            this.normalFont = srcInfo.normalFont;
            this.normalSize = srcInfo.normalSize;
            this.orderStartDate = srcInfo.orderStartDate;
            this.overlayOption = srcInfo.overlayOption;
            this.recentLoadCommentInterval = srcInfo.recentLoadCommentInterval;

            // changeFlag decides whether the share code needs a new analysis. It compares the
            // current code with the incoming one before the current code is overwritten.
            bool changeFlag = false;
            // When the current code is present, a change means the incoming code is non-null and
            // different. Example: "A" to "A" leaves changeFlag false and keeps the existing
            // analysis. "A" to null also leaves it false, but the null code then clears the
            // analysis below.
            if (this.shareCode != null && this.shareCode.Length > 0)
            {
                if (srcInfo.shareCode != null && !this.shareCode.Equals(srcInfo.shareCode))
                {
                    changeFlag = true;
                }
            }
            else
            {
                // When the current code is empty or null, any non-empty incoming code counts as a
                // change, so the first code entered is always analysed.
                if (srcInfo.shareCode != null && srcInfo.shareCode.Length > 0)
                {
                    changeFlag = true;
                }
            }
            this.shareCode = srcInfo.shareCode;
            // Example: current "A" with incoming "" sets changeFlag true, but the empty code takes
            // the else branch, so the analysis becomes null instead of being computed.
            if (this.shareCode != null && this.shareCode.Length > 0)
            {
                if (changeFlag)
                {
                    // No exception handling surrounds this call, unlike the one in loadFromFile. A
                    // failure leaves copy with the earlier fields and shareCode already replaced.
                    this.shareCodeAnalyze = ShareCodeUtils.shareCodeAnalyze(this.shareCode);
                }
            }
            else
            {
                this.shareCodeAnalyze = null;
            }

            this.smallFont = srcInfo.smallFont;
            this.smallSize = srcInfo.smallSize;

            // The trial fields are copied as they are, without being checked or created again.
            this.trialCode = srcInfo.trialCode;
            this.trialDate = srcInfo.trialDate;
            this.trialParam = srcInfo.trialParam;

            this.upDownViewTime = srcInfo.upDownViewTime;

            this.penaltyOutOption = srcInfo.penaltyOutOption;
        }

        /// <summary>
        /// 実行ディレクトリにあるoptionファイルを読み込む
        /// </summary>
        public void loadFromFile()
        {
            // Uses the same startup-directory path as saveToFile and IsOptionFileExist.
            string fileName = DalvoDexUtils.getStartupPath() + "\\" + OptionInfo.option_file;
            this.loadFromFile(fileName);
        }

        /// <summary>
        /// オプションファイルを読み込む
        /// </summary>
        /// <param name="fileName"></param>
        public void loadFromFile(string fileName)
        {
            string stCurElement;
            string stTemp;

            // Section flags. Each one is set when its section element opens and cleared at its end
            // tag, or at once when the element is self-closing. A child element throws a numbered
            // error while its section flag is false.
            bool accountFlag = false;
            bool viewFlag = false;
            bool commFlag = false;
            bool overFlag = false;
            bool graphFlag = false;
            bool envFlag = false;
            bool ngFlag = false;

            bool penaltyFlag = false;
            // Holds the command filter being built while a CommandFilter element is read.
            PenaltyOut pout = null;

            XmlTextReader reader = null;

            // The error state is cleared and the loaded flag reset before reading, so a missing
            // file or an exception inside the read loop leaves isLoadFile false.
            ErrorInfo.Instance.ClearError();
            this._isload = false;

            try
            {
                // A missing file is not an error. The method returns with the existing values
                // intact, and the checks after the finally block are skipped.
                if (!System.IO.File.Exists(fileName))
                {
                    return;
                }

                reader = new XmlTextReader(fileName);

                // dummy read
                reader.Read();

                // Each pass handles one node, and only Element and EndElement nodes matter.
                // Attributes are read from the current element before the reader moves on.
                while (reader.Read())
                {
                    // Element
                    switch (reader.NodeType)
                    {
                        case XmlNodeType.Element:

                            #region element

                            // A missing or empty version on the root element becomes 2.0, a
                            // version above 6.0 throws, and text that decimal.Parse cannot read
                            // also throws. Later branches depend on FileVersion, so its value
                            // affects only the elements that come after the root.
                            if (reader.LocalName.Equals("PlayerOption"))
                            {
                                // version
                                stTemp = reader.GetAttribute("version");
                                if (stTemp != null && stTemp.Length > 0)
                                {
                                    this.FileVersion = decimal.Parse(stTemp);
                                    if (this.FileVersion > OptionInfo.current_version_decimal)
                                    {
                                        throw new Exception("このオプションファイルは未サポートです。");
                                    }
                                }
                                else
                                {
                                    this.FileVersion = OptionInfo.current_version_decimal_2;
                                }
                            }
                            else if (reader.LocalName.Equals("AccountInfo"))
                            {
                                accountFlag = true;
                            }
                            else if (reader.LocalName.Equals("ViewOption"))
                            {
                                viewFlag = true;
                            }
                            else if (reader.LocalName.Equals("CommentOption"))
                            {
                                commFlag = true;

                                // bool.Parse throws on a null or unrecognised value. The catch
                                // turns any such attribute into false instead of failing the load,
                                // and autoDelete below is handled the same way.
                                stTemp = reader.GetAttribute("autoSave");
                                try
                                {
                                    this.commentAutoSave = bool.Parse(stTemp);
                                }
                                catch (Exception)
                                {
                                    this.commentAutoSave = false;
                                }

                                stTemp = reader.GetAttribute("autoDelete");
                                try
                                {
                                    this.commentAutoDelete = bool.Parse(stTemp);
                                }
                                catch (Exception)
                                {
                                    this.commentAutoDelete = false;
                                }
                            }
                            else if (reader.LocalName.Equals("Download"))
                            {
                                // Download has to sit inside CommentOption (Code001) and carry a
                                // non-blank path (Code002).
                                if (!commFlag)
                                {
                                    throw new Exception("オプションファイル不正(Code001)");
                                }

                                this.commentPath = reader.GetAttribute("path");
                                if (this.commentPath == null || this.commentPath.Trim().Length == 0)
                                {
                                    throw new Exception("オプションファイル不正(Code002)");
                                }

                                // A path that no longer exists turns auto-save off, and that in
                                // turn forces commentMode to portal after the loop.
                                if (!Directory.Exists(this.commentPath))
                                {
                                    this.commentAutoSave = false;
                                }
                            }
                            else if (reader.LocalName.Equals("LoadComment"))
                            {
                                // 過去ログの読みこみ方式
                                if (!commFlag)
                                {
                                    throw new Exception("オプションファイル不正(Code003)");
                                }

                                stTemp = reader.GetAttribute("mode");
                                if (stTemp == null || stTemp.Trim().Length == 0)
                                {
                                    throw new Exception("オプションファイル不正(Code004)");
                                }

                                // Local mode needs both intervals as integers from 0 to 999.
                                // Example: interval="30" with recentInterval="1000" passes the
                                // first check and throws Code008. A mode other than local or
                                // portal changes nothing.
                                if (commentmode_local.Equals(stTemp))
                                {
                                    this.commentMode = LoadCommentMode.local;

                                    stTemp = reader.GetAttribute("interval");
                                    try
                                    {
                                        this.loadCommentInterval = int.Parse(stTemp);
                                    }
                                    catch
                                    {
                                        throw new Exception("オプションファイル不正(Code005)");
                                    }

                                    if (this.loadCommentInterval < 0 || this.loadCommentInterval > 999)
                                    {
                                        throw new Exception("オプションファイル不正(Code006)");
                                    }
                                    stTemp = reader.GetAttribute("recentInterval");
                                    try
                                    {
                                        this.recentLoadCommentInterval = int.Parse(stTemp);
                                    }
                                    catch
                                    {
                                        throw new Exception("オプションファイル不正(Code007)");
                                    }

                                    if (this.recentLoadCommentInterval < 0 || this.recentLoadCommentInterval > 999)
                                    {
                                        throw new Exception("オプションファイル不正(Code008)");
                                    }
                                }
                                else if (commentmode_portal.Equals(stTemp))
                                {
                                    this.commentMode = LoadCommentMode.portal;
                                }
                            }
                            else if (reader.LocalName.Equals("NicoNico"))
                            {
                                // アカウント情報(6.0)
                                if (!accountFlag)
                                {
                                    throw new Exception("オプションファイル不正(Code011)");
                                }

                                // Before 6.0 the account is in an email attribute and counts as
                                // used whenever that text is non-blank. From 6.0 on, an explicit
                                // used flag decides, and the account and password are read only
                                // when it is true; otherwise they keep their previous values.
                                if (this.FileVersion < OptionInfo.current_version_decimal)
                                {
                                    this.nicoOption.accountName = reader.GetAttribute("email");
                                    // unprotectPassword returns the stored text unchanged when it
                                    // is not protected data for this user, so plain passwords in
                                    // older files still load.
                                    this.nicoOption.password = OptionInfo.unprotectPassword(reader.GetAttribute("password"));

                                    if (this.nicoOption.accountName != null && this.nicoOption.accountName.Trim().Length > 0)
                                    {
                                        this.nicoOption.isUsed = true;
                                    }
                                    else
                                    {
                                        this.nicoOption.isUsed = false;
                                    }
                                }
                                else
                                {
                                    stTemp = reader.GetAttribute("used");
                                    if (stTemp == null)
                                    {
                                        this.nicoOption.isUsed = false;
                                    }
                                    else
                                    {
                                        try
                                        {
                                            this.nicoOption.isUsed = bool.Parse(stTemp);
                                        }
                                        catch
                                        {
                                            // A used value that bool.Parse rejects reports the
                                            // same code as an account element outside AccountInfo.
                                            throw new Exception("オプションファイル不正(Code011)");
                                        }
                                    }

                                    if (this.nicoOption.isUsed)
                                    {
                                        this.nicoOption.accountName = reader.GetAttribute("account");
                                        this.nicoOption.password = OptionInfo.unprotectPassword(reader.GetAttribute("password"));
                                    }
                                }
                            }
                            else if (reader.LocalName.Equals("Font"))
                            {
                                // 表示設定
                                if (!viewFlag)
                                {
                                    throw new Exception("オプションファイル不正(Code021)");
                                }

                                // type selects small, normal or large, and any other value,
                                // including a missing type, is ignored. The font name is taken as
                                // it is, even when the attribute is absent.
                                stCurElement = reader.GetAttribute("type");
                                if ("small".Equals(stCurElement))
                                {
                                    this.smallFont = reader.GetAttribute("name");
                                    stTemp = reader.GetAttribute("size");
                                    // Sizes must be from 8 to 50. Example: size="60" is replaced
                                    // by 12, and size="abc" fails decimal.Parse and also becomes
                                    // 12. The normal and large branches below use 20 and 28 in the
                                    // same way.
                                    try
                                    {
                                        this.smallSize = decimal.Parse(stTemp);
                                        if (this.smallSize < 8 || this.smallSize > 50)
                                        {
                                            this.smallSize = 12;
                                        }
                                    }
                                    catch (Exception)
                                    {
                                        this.smallSize = 12;
                                    }
                                }
                                else if ("normal".Equals(stCurElement))
                                {
                                    this.normalFont = reader.GetAttribute("name");
                                    stTemp = reader.GetAttribute("size");
                                    try
                                    {
                                        this.normalSize = decimal.Parse(stTemp);
                                        if (this.normalSize < 8 || this.normalSize > 50)
                                        {
                                            this.normalSize = 20;
                                        }
                                    }
                                    catch (Exception)
                                    {
                                        this.normalSize = 20;
                                    }
                                }
                                else if ("large".Equals(stCurElement))
                                {
                                    this.largeFont = reader.GetAttribute("name");
                                    stTemp = reader.GetAttribute("size");
                                    try
                                    {
                                        this.largeSize = decimal.Parse(stTemp);
                                        if (this.largeSize < 8 || this.largeSize > 50)
                                        {
                                            this.largeSize = 28;
                                        }
                                    }
                                    catch (Exception)
                                    {
                                        this.largeSize = 28;
                                    }
                                }
                            }
                            else if (reader.LocalName.Equals("CommentSpeed"))
                            {
                                if (!viewFlag)
                                {
                                    throw new Exception("オプションファイル不正(Code031)");
                                }

                                // The rate is kept only from 20 to 500; anything else, or text
                                // that cannot be parsed, becomes 100.
                                stTemp = reader.GetAttribute("rate");
                                try
                                {
                                    this.commentSpeed = decimal.Parse(stTemp);
                                    if (this.commentSpeed < 20 || this.commentSpeed > 500)
                                    {
                                        this.commentSpeed = 100;
                                    }
                                }
                                catch (Exception)
                                {
                                    this.commentSpeed = 100;
                                }
                            }
                            else if (reader.LocalName.Equals("UpDownViewTime"))
                            {
                                if (!viewFlag)
                                {
                                    throw new Exception("オプションファイル不正(Code041)");
                                }

                                // An out-of-range time such as 0.5 falls back to 2.5, but a
                                // missing or unparseable time throws Code042 instead.
                                stTemp = reader.GetAttribute("time");
                                try
                                {
                                    this.upDownViewTime = decimal.Parse(stTemp);
                                    if (this.upDownViewTime < 1.0M || this.upDownViewTime > 10.0M)
                                    {
                                        this.upDownViewTime = OptionInfo.defalutUpdownViewTime;
                                    }
                                }
                                catch (Exception)
                                {
                                    throw new Exception("オプションファイル不正(Code042)");
                                }
                            }
                            else if (reader.LocalName.Equals("CommentColor"))
                            {
                                if (!viewFlag)
                                {
                                    throw new Exception("オプションファイル不正(Code051)");
                                }

                                stTemp = reader.GetAttribute("value");
                                // Colours must pass DalvoDexUtils.checkColor. getOptionFontColor
                                // maps only the names it lists and uses white for anything else.
                                if (!DalvoDexUtils.checkColor(stTemp))
                                {
                                    throw new Exception("オプションファイル不正(Code052)");
                                }

                                this.commentColor = stTemp;
                            }
                            else if (reader.LocalName.Equals("CommentShadow"))
                            {
                                if (!viewFlag)
                                {
                                    throw new Exception("オプションファイル不正(Code061)");
                                }

                                // An unparseable shadow value fails the load with Code062, unlike
                                // the CommentOption flags, which fall back to false.
                                stTemp = reader.GetAttribute("value");
                                try
                                {
                                    this.commentShadow = bool.Parse(stTemp);
                                }
                                catch (Exception)
                                {
                                    throw new Exception("オプションファイル不正(Code062)");
                                }
                            }
                            else if (reader.LocalName.Equals("OverlayOption"))
                            {
                                overFlag = true;

                                // use is required. When it is true, overlayPath and
                                // liveCommentPath must both be non-blank or the load throws. A
                                // directory that does not exist only turns the overlay off, and
                                // reading goes on.
                                stTemp = reader.GetAttribute("use");
                                try
                                {
                                    this.overlayOption.isOverlayEnabled = bool.Parse(stTemp);
                                }
                                catch (Exception)
                                {
                                    throw new Exception("オプションファイル不正(Code071)");
                                }

                                if (this.overlayOption.isOverlayEnabled)
                                {
                                    this.overlayOption.overlayPath = reader.GetAttribute("overlayPath");
                                    if (this.overlayOption.overlayPath == null || this.overlayOption.overlayPath.Trim().Length == 0)
                                    {
                                        throw new Exception("オプションファイル不正(Code072)");
                                    }

                                    if (!Directory.Exists(this.overlayOption.overlayPath))
                                    {
                                        this.overlayOption.isOverlayEnabled = false;
                                    }

                                    this.overlayOption.liveCommentPath = reader.GetAttribute("liveCommentPath");
                                    if (this.overlayOption.liveCommentPath == null || this.overlayOption.liveCommentPath.Trim().Length == 0)
                                    {
                                        throw new Exception("オプションファイル不正(Code073)");
                                    }

                                    if (!Directory.Exists(this.overlayOption.liveCommentPath))
                                    {
                                        this.overlayOption.isOverlayEnabled= false;
                                    }
                                }

                            }
                            else if (reader.LocalName.Equals("AsciiArtView"))
                            {
                                // AsciiArtView must sit inside OverlayOption. The exception for a
                                // count outside 10 to 100 is thrown inside the try block, so the
                                // catch replaces it, and such counts are reported as Code084, the
                                // same code as unparseable ones.
                                if (!overFlag)
                                {
                                    throw new Exception("オプションファイル不正(Code081)");
                                }

                                stTemp = reader.GetAttribute("sethidden");
                                try
                                {
                                    this.overlayOption.notChangeAAFlag = bool.Parse(stTemp);
                                }
                                catch (Exception)
                                {
                                    throw new Exception("オプションファイル不正(Code082)");
                                }

                                // The characters are stored as given, and are null when the
                                // attribute is absent.
                                this.overlayOption.AAChars = reader.GetAttribute("AAChar");

                                stTemp = reader.GetAttribute("AACount");
                                try
                                {
                                    this.overlayOption.leastAACharCount = int.Parse(stTemp);
                                    if (this.overlayOption.leastAACharCount < 10 || this.overlayOption.leastAACharCount > 100)
                                    {
                                        throw new Exception("オプションファイル不正(Code083)");
                                    }
                                }
                                catch (Exception)
                                {
                                    throw new Exception("オプションファイル不正(Code084)");
                                }
                            }
                            else if (reader.LocalName.Equals("GraphViewOption"))
                            {
                                graphFlag = true;
                            }
                            else if (reader.LocalName.Equals("CommentGraph"))
                            {
                                if (!graphFlag)
                                {
                                    throw new Exception("オプションファイル不正(Code091)");
                                }

                                // Graph colors go through the same checkColor test as the comment
                                // color, and each graph element must sit inside GraphViewOption.
                                stTemp = reader.GetAttribute("color");
                                if (!DalvoDexUtils.checkColor(stTemp))
                                {
                                    throw new Exception("オプションファイル不正(Code092)");
                                }

                                this.graphViewOption.commentGraphColor = stTemp;
                            }
                            else if (reader.LocalName.Equals("TimeLineGraph"))
                            {
                                if (!graphFlag)
                                {
                                    throw new Exception("オプションファイル不正(Code101)");
                                }

                                stTemp = reader.GetAttribute("view");
                                try
                                {
                                    this.graphViewOption.isTimeLine = bool.Parse(stTemp);
                                }
                                catch
                                {
                                    throw new Exception("オプションファイル不正(Code102)");
                                }

                                stTemp = reader.GetAttribute("color");
                                if (!DalvoDexUtils.checkColor(stTemp))
                                {
                                    throw new Exception("オプションファイル不正(Code103)");
                                }

                                this.graphViewOption.timeLineColor = stTemp;
                            }
                            else if (reader.LocalName.Equals("SumGraph"))
                            {
                                if (!graphFlag)
                                {
                                    throw new Exception("オプションファイル不正(Code111)");
                                }

                                stTemp = reader.GetAttribute("view");
                                try
                                {
                                    this.graphViewOption.isSumGraph = bool.Parse(stTemp);
                                }
                                catch
                                {
                                    throw new Exception("オプションファイル不正(Code112)");
                                }

                                stTemp = reader.GetAttribute("color");
                                if (!DalvoDexUtils.checkColor(stTemp))
                                {
                                    throw new Exception("オプションファイル不正(Code113)");
                                }
                                this.graphViewOption.sumGraphColor = stTemp;
                            }
                            else if (reader.LocalName.Equals("ShareWare"))
                            {
                                // ShareWare needs no section flag. If analysing the share code
                                // throws, the code is dropped entirely, and the rest of this
                                // branch treats the file as having no share code.
                                this.shareCode = reader.GetAttribute("code");
                                this.shareCodeAnalyze = null;

                                if (this.shareCode != null)
                                {
                                    try
                                    {
                                        this.shareCodeAnalyze = ShareCodeUtils.shareCodeAnalyze(this.shareCode);
                                    }
                                    catch
                                    {
                                        this.shareCodeAnalyze = null;
                                        this.shareCode = null;
                                    }
                                }

                                // Trial attributes are read only when there is no share code or
                                // its major version is below 6. With a code of version 6 or later,
                                // the trial fields keep their previous values.
                                if (this.shareCode == null || this.shareCodeAnalyze.majorVersion < 6)
                                {
                                    this.trialCode = reader.GetAttribute("trialcode");
                                    if (this.trialCode == null || this.trialCode.Length == 0)
                                    {
                                        // Missing trial data is allowed for files older than 5.2
                                        // or when a share code exists. Example: a 6.0 file with no
                                        // code and no trialcode throws Code121.
                                        if (this.FileVersion >= OptionInfo.trialcode_version && this.shareCode == null)
                                        {
                                            throw new Exception("オプションファイル不正(Code121)");
                                        }
                                    }

                                    stTemp = reader.GetAttribute("trialparam");
                                    if (stTemp == null || stTemp.Length == 0)
                                    {
                                        this.trialParam = -1;

                                        if (this.FileVersion >= OptionInfo.trialcode_version && this.shareCode == null)
                                        {
                                            throw new Exception("オプションファイル不正(Code122)");
                                        }
                                    }
                                    else
                                    {
                                        try
                                        {
                                            this.trialParam = int.Parse(stTemp);
                                        }
                                        catch
                                        {
                                            throw new Exception("オプションファイル不正(Code123)");
                                        }

                                        // trialparam must be from 10001 to 65535. Example: 10000
                                        // throws Code124.
                                        if (this.trialParam < 10001 || this.trialParam > 65535)
                                        {
                                            throw new Exception("オプションファイル不正(Code124)");
                                        }
                                    }

                                    // For files older than 6.0, a valid share code replaces any
                                    // trial, so both trial fields are cleared and no trial date is
                                    // derived.
                                    if (shareCodeAnalyze != null && this.trialCode != null)
                                    {
                                        if (this.FileVersion < OptionInfo.multiplayer_version)
                                        {
                                            this.trialParam = -1;
                                            this.trialCode = null;
                                        }
                                    }

                                    // trialDate is derived only when both the parameter and the
                                    // code are present, and any failure in getTrialDate becomes
                                    // Code125.
                                    if (this.trialParam != -1 && this.trialCode != null)
                                    {
                                        try
                                        {
                                            CodeLogic cl = new CodeLogic();
                                            this.trialDate = cl.getTrialDate(this.trialCode, this.trialParam);
                                        }
                                        catch
                                        {
                                            throw new Exception("オプションファイル不正(Code125)");
                                        }
                                    }
                                }
                            }
                            else if (reader.LocalName.Equals("Environment"))
                            {
                                // Only an Environment nested inside one that is still open throws
                                // here. envFlag is set only for a non-empty element, because a
                                // self-closing one has no children and no end tag.
                                if (envFlag)
                                {
                                    throw new Exception("オプションファイル不正(Code131)");
                                }

                                if (!reader.IsEmptyElement)
                                {
                                    envFlag = true;
                                }
                            }
                            else if (reader.LocalName.Equals("Favorite"))
                            {
                                if (!envFlag)
                                {
                                    throw new Exception("オプションファイル不正(Code141)");
                                }

                                stTemp = reader.GetAttribute("path");
                                if (stTemp == null || stTemp.Length == 0)
                                {
                                    throw new Exception("オプションファイル不正(Code142)");
                                }
                                // The path must be non-empty before trimming, so a path of only
                                // spaces passes the check and is stored as an empty string. Group
                                // below is handled the same way.
                                this.favoritePath = stTemp.Trim();
                            }
                            else if (reader.LocalName.Equals("Group"))
                            {
                                if (!envFlag)
                                {
                                    throw new Exception("オプションファイル不正(Code151)");
                                }

                                stTemp = reader.GetAttribute("path");
                                if (stTemp == null || stTemp.Length == 0)
                                {
                                    throw new Exception("オプションファイル不正(Code152)");
                                }
                                this.groupPath = stTemp.Trim();
                            }
                            else if (reader.LocalName.Equals("NGList"))
                            {
                                // Works like Environment: only a nested NGList throws, the list is
                                // created if null, and the flag is set only when the element can
                                // hold children.
                                if (ngFlag)
                                {
                                    throw new Exception("オプションファイル不正(Code161)");
                                }

                                if (this.ngList == null)
                                {
                                    this.ngList = new NGCommentList();
                                }

                                if (!reader.IsEmptyElement)
                                {
                                    ngFlag = true;
                                }
                            }
                            else if (reader.LocalName.Equals("NGInfo"))
                            {
                                if (!ngFlag)
                                {
                                    throw new Exception("オプションファイル不正(Code171)");
                                }

                                // Each NGInfo element adds one entry. target must be comment or id
                                // (Code172), and regexp must parse as a boolean (Code173).
                                NGInfo info = new NGInfo();

                                stTemp = reader.GetAttribute("target");
                                if ("comment".Equals(stTemp))
                                {
                                    info.ngType = NGInfoType.comment;
                                }
                                else if ("id".Equals(stTemp))
                                {
                                    info.ngType = NGInfoType.id;
                                }
                                else
                                {
                                    throw new Exception("オプションファイル不正(Code172)");
                                }

                                stTemp = reader.GetAttribute("regexp");
                                try
                                {
                                    info.isRegExp = bool.Parse(stTemp);
                                }
                                catch (Exception)
                                {
                                    throw new Exception("オプションファイル不正(Code173)");
                                }

                                stTemp = reader.GetAttribute("text");
                                // Text is required for comment targets and for any regular
                                // expression. An id target with regexp false may have empty or
                                // missing text, which is stored as it is.
                                if (info.ngType == NGInfoType.comment || info.isRegExp)
                                {
                                    if (stTemp == null || stTemp.Length == 0)
                                    {
                                        throw new Exception("オプションファイル不正(Code174)");
                                    }
                                }
                                info.text = stTemp;

                                // Entries are appended to the existing list, so loading into the
                                // same instance twice adds the file's entries again.
                                this.ngList.itemlist.Add(info);
                            }
                            else if (reader.LocalName.Equals("PenaltyOutOption"))
                            {
                                penaltyFlag = true;

                                if (this.penaltyOutOption == null)
                                {
                                    this.penaltyOutOption = new PenaltyOutOption();
                                }
                            }
                            else if (reader.LocalName.Equals("CountFilter"))
                            {
                                if (!penaltyFlag)
                                {
                                    throw new Exception("オプションファイル不正(Code181)");
                                }
                                stTemp = reader.GetAttribute("used");
                                try
                                {
                                    this.penaltyOutOption.isCountFilter = bool.Parse(stTemp);
                                }
                                catch
                                {
                                    throw new Exception("オプションファイル不正(Code182)");
                                }

                                // When the count filter is used, a new PenaltyOut replaces any
                                // earlier one. limitcount must parse as an integer but has no
                                // range check. When the filter is not used, countFilter keeps
                                // whatever it held.
                                if (this.penaltyOutOption.isCountFilter)
                                {
                                    this.penaltyOutOption.countFilter = new PenaltyOut();
                                    this.penaltyOutOption.countFilter.type = PenaltyOutType.countfilter;
                                    stTemp = reader.GetAttribute("limitcount");
                                    try
                                    {
                                        this.penaltyOutOption.countFilter.limitCount = int.Parse(stTemp);
                                    }
                                    catch
                                    {
                                        throw new Exception("オプションファイル不正(Code183)");
                                    }
                                }
                            }
                            else if (reader.LocalName.Equals("CommandFilterList"))
                            {
                                if (!penaltyFlag)
                                {
                                    throw new Exception("オプションファイル不正(Code191)");
                                }
                                stTemp = reader.GetAttribute("used");
                                try
                                {
                                    this.penaltyOutOption.isCommandFilter = bool.Parse(stTemp);
                                }
                                catch
                                {
                                    throw new Exception("オプションファイル不正(Code192)");
                                }

                                if (this.penaltyOutOption.isCommandFilter)
                                {
                                    // The command list is created anew here, dropping earlier
                                    // entries. CommandFilter elements are accepted only after a
                                    // CommandFilterList whose used flag is true (Code202).
                                    this.penaltyOutOption.commandFilterList = new List<PenaltyOut>();
                                }
                            }
                            else if (reader.LocalName.Equals("CommandFilter"))
                            {
                                if (!penaltyFlag)
                                {
                                    throw new Exception("オプションファイル不正(Code201)");
                                }
                                if (!this.penaltyOutOption.isCommandFilter)
                                {
                                    throw new Exception("オプションファイル不正(Code202)");
                                }

                                // Each CommandFilter becomes one PenaltyOut with a required
                                // integer limitcount and a non-blank command, which is stored
                                // untrimmed.
                                pout = new PenaltyOut();
                                pout.type = PenaltyOutType.commandfilter;

                                stTemp = reader.GetAttribute("limitcount");
                                try
                                {
                                    pout.limitCount = int.Parse(stTemp);
                                }
                                catch
                                {
                                    throw new Exception("オプションファイル不正(Code203)");
                                }

                                stTemp = reader.GetAttribute("command");
                                if (stTemp == null || stTemp.Trim().Length == 0)
                                {
                                    throw new Exception("オプションファイル不正(Code204)");
                                }

                                pout.command = stTemp;

                                this.penaltyOutOption.commandFilterList.Add(pout);
                            }

                            #endregion

                            // A self-closing element produces no EndElement node, so its section
                            // flag is cleared here. Otherwise a flag such as the one for
                            // ViewOption would stay set and accept later child elements outside
                            // their section.
                            if (reader.IsEmptyElement)
                            {
                                if (reader.LocalName.Equals("AccountInfo"))
                                {
                                    accountFlag = false;
                                }
                                else if (reader.LocalName.Equals("ViewOption"))
                                {
                                    viewFlag = false;
                                }
                                else if (reader.LocalName.Equals("CommentOption"))
                                {
                                    commFlag = false;
                                }
                                else if (reader.LocalName.Equals("OverlayOption"))
                                {
                                    overFlag = false;
                                }
                                else if (reader.LocalName.Equals("GraphViewOption"))
                                {
                                    graphFlag = false;
                                }
                                else if (reader.LocalName.Equals("Environment"))
                                {
                                    envFlag = false;
                                }
                                else if (reader.LocalName.Equals("NGList"))
                                {
                                    ngFlag = false;
                                }
                                else if (reader.LocalName.Equals("PenaltyOutOption"))
                                {
                                    penaltyFlag = false;
                                }
                            }

                            break;

                        case XmlNodeType.EndElement:

                            #region endelement

                            // End tags close sections; the end tags of other elements need no
                            // action.
                            if (reader.LocalName.Equals("AccountInfo"))
                            {
                                accountFlag = false;
                            }
                            else if (reader.LocalName.Equals("ViewOption"))
                            {
                                viewFlag = false;
                            }
                            else if (reader.LocalName.Equals("CommentOption"))
                            {
                                commFlag = false;
                            }
                            else if (reader.LocalName.Equals("OverlayOption"))
                            {
                                overFlag = false;
                            }
                            else if (reader.LocalName.Equals("GraphViewOption"))
                            {
                                graphFlag = false;
                            }
                            else if (reader.LocalName.Equals("Environment"))
                            {
                                envFlag = false;
                            }
                            else if (reader.LocalName.Equals("NGList"))
                            {
                                ngFlag = false;
                            }
                            else if (reader.LocalName.Equals("PenaltyOutOption"))
                            {
                                penaltyFlag = false;
                            }

                            #endregion

                            break;

                        default:
                            break;
                    }
                }

                // Marked as loaded only after every node was read without an exception. The checks
                // after the finally block can still throw after this point.
                this._isload = true;
            }
            finally
            {
                // Closing in the finally block releases the file even when a validation exception
                // is leaving the method.
                if (reader != null)
                {
                    reader.Close();
                }
            }

            // Local comment loading is not kept without auto-save. Example: autoSave="false" with
            // mode="local" ends as portal, even though the intervals were read.
            if (!this.commentAutoSave)
            {
                this.commentMode = LoadCommentMode.portal;
            }

            // A file at version 5.2 or later must yield either a successful share code analysis or
            // a trial code.
            if (this.FileVersion >= OptionInfo.trialcode_version)
            {
                if (this.shareCodeAnalyze == null && this.trialCode == null)
                {
                    throw new Exception("オプションファイル不正(Code999)");
                }
            }
        }

        /// <summary>
        /// パスワードをユーザごとの鍵で暗号化する(DPAPI)
        /// </summary>
        private static string protectPassword(string password)
        {
            // Null and empty passwords are returned unchanged, and unprotectPassword gives the
            // same value back, so they make the round trip as themselves.
            if (password == null || password.Length == 0)
            {
                return password;
            }
            // Uses DPAPI with CurrentUser scope, so unprotecting under another Windows user fails.
            // The bytes are Base64-encoded to fit in an XML attribute.
            byte[] data = ProtectedData.Protect(Encoding.UTF8.GetBytes(password), null, DataProtectionScope.CurrentUser);
            return Convert.ToBase64String(data);
        }

        /// <summary>
        /// 暗号化したパスワードを戻す。以前の平文のパスワードはそのまま使う
        /// </summary>
        private static string unprotectPassword(string stored)
        {
            // Any failure returns the input as it is, whether the text is not Base64, is null, or
            // was protected by another user. That is how older plain-text passwords keep loading,
            // and it also means a value from another user comes back still encrypted.
            try
            {
                byte[] data = ProtectedData.Unprotect(Convert.FromBase64String(stored), null, DataProtectionScope.CurrentUser);
                return Encoding.UTF8.GetString(data);
            }
            catch
            {
                return stored;
            }
        }

        /// <summary>
        /// 情報をファイルに保存する
        /// </summary>
        public void saveToFile()
        {
            // Clears the error state before saving, as loadFromFile does before reading.
            ErrorInfo.Instance.ClearError();

            string fileName = DalvoDexUtils.getStartupPath() + "\\" + OptionInfo.option_file;

            string saveMessage = "オプションファイル";
            // The writing is delegated: SaveFileUtils.saveToFile receives FileSave as the callback
            // that writes the XML to the file name it passes in.
            SaveFileUtils.saveToFile(saveMessage, fileName, FileSave);
        }

        /// <summary>
        /// セーブ処理
        /// </summary>
        /// <param name="stFileName"></param>
        public void FileSave(string stFileName)
        {
            XmlTextWriter writer = null;

            try
            {
                // Writes UTF-8 with indentation, and WriteStartDocument(true) marks the document
                // as standalone.
                writer = new XmlTextWriter(stFileName, Encoding.UTF8);
                writer.Formatting = Formatting.Indented;

                writer.WriteStartDocument(true);
                writer.WriteStartElement("PlayerOption");
                // Always 6.0, so a reload applies the 6.0 account layout and the 5.2 trial checks
                // to every saved file.
                writer.WriteAttributeString("version", OptionInfo.current_version);

                #region Account

                writer.WriteStartElement("AccountInfo");
                writer.WriteStartElement("NicoNico");
                writer.WriteAttributeString("used", this.nicoOption.isUsed.ToString());
                // Credentials are written only when the account is in use, matching the 6.0
                // loading rules. The password is written encrypted for the current user.
                if (this.nicoOption.isUsed)
                {
                    writer.WriteAttributeString("account", this.nicoOption.accountName);
                    writer.WriteAttributeString("password", OptionInfo.protectPassword(this.nicoOption.password));
                }
                writer.WriteEndElement();
                writer.WriteEndElement();

                #endregion

                // Writes three Font elements, then CommentColor, CommentShadow, CommentSpeed and
                // UpDownViewTime. The loader needs them only to be inside ViewOption, not in this
                // order.
                writer.WriteStartElement("ViewOption");
                writer.WriteStartElement("Font");
                writer.WriteAttributeString("type", "small");
                writer.WriteAttributeString("name", this.smallFont);
                // Sizes are written with decimal.ToString and read back with decimal.Parse, and
                // both use the current culture.
                writer.WriteAttributeString("size", this.smallSize.ToString());
                writer.WriteEndElement();
                writer.WriteStartElement("Font");
                writer.WriteAttributeString("type", "normal");
                writer.WriteAttributeString("name", this.normalFont);
                writer.WriteAttributeString("size", this.normalSize.ToString());
                writer.WriteEndElement();
                writer.WriteStartElement("Font");
                writer.WriteAttributeString("type", "large");
                writer.WriteAttributeString("name", this.largeFont);
                writer.WriteAttributeString("size", this.largeSize.ToString());
                writer.WriteEndElement();

                writer.WriteStartElement("CommentColor");
                writer.WriteAttributeString("value", this.commentColor);
                writer.WriteEndElement();

                writer.WriteStartElement("CommentShadow");
                writer.WriteAttributeString("value", this.commentShadow.ToString());
                writer.WriteEndElement();

                writer.WriteStartElement("CommentSpeed");
                writer.WriteAttributeString("rate", this.commentSpeed.ToString());
                writer.WriteEndElement();

                writer.WriteStartElement("UpDownViewTime");
                writer.WriteAttributeString("time", this.upDownViewTime.ToString());
                writer.WriteEndElement();

                writer.WriteEndElement();

                writer.WriteStartElement("CommentOption");
                writer.WriteAttributeString("autoSave", this.commentAutoSave.ToString());
                writer.WriteAttributeString("autoDelete", this.commentAutoDelete.ToString());
                // Download is left out when auto-save is off or no path is set, and the loader
                // does not require it.
                if (this.commentAutoSave && this.commentPath != null)
                {
                    writer.WriteStartElement("Download");
                    writer.WriteAttributeString("path", this.commentPath);
                    writer.WriteEndElement();
                }

                // LoadComment is always written, but the intervals only in local mode, which
                // matches the loader, since it requires them only there.
                writer.WriteStartElement("LoadComment");
                switch (this.commentMode)
                {
                    case LoadCommentMode.local:
                        writer.WriteAttributeString("mode", commentmode_local);
                        writer.WriteAttributeString("interval", this.loadCommentInterval.ToString());
                        writer.WriteAttributeString("recentInterval", this.recentLoadCommentInterval.ToString());
                        break;
                    case LoadCommentMode.portal:
                        writer.WriteAttributeString("mode", commentmode_portal);
                        break;
                }
                writer.WriteEndElement();

                writer.WriteEndElement();

                writer.WriteStartElement("OverlayOption");
                writer.WriteAttributeString("use", this.overlayOption.isOverlayEnabled.ToString());
                // The paths and the AsciiArtView element are written only while the overlay is
                // enabled. The AA settings of a disabled overlay are therefore not saved, and a
                // reload leaves them at their defaults.
                if (this.overlayOption.isOverlayEnabled)
                {
                    writer.WriteAttributeString("overlayPath", this.overlayOption.overlayPath);
                    writer.WriteAttributeString("liveCommentPath", this.overlayOption.liveCommentPath);
                    writer.WriteStartElement("AsciiArtView");
                    writer.WriteAttributeString("sethidden", this.overlayOption.notChangeAAFlag.ToString());
                    writer.WriteAttributeString("AAChar", this.overlayOption.AAChars);
                    writer.WriteAttributeString("AACount", this.overlayOption.leastAACharCount.ToString());
                    writer.WriteEndElement();
                }
                writer.WriteEndElement();

                writer.WriteStartElement("GraphViewOption");
                writer.WriteStartElement("CommentGraph");
                writer.WriteAttributeString("color", this.graphViewOption.commentGraphColor);
                writer.WriteEndElement();
                writer.WriteStartElement("TimeLineGraph");
                writer.WriteAttributeString("view", this.graphViewOption.isTimeLine.ToString());
                writer.WriteAttributeString("color", this.graphViewOption.timeLineColor);
                writer.WriteEndElement();
                writer.WriteStartElement("SumGraph");
                writer.WriteAttributeString("view", this.graphViewOption.isSumGraph.ToString());
                writer.WriteAttributeString("color", this.graphViewOption.sumGraphColor);
                writer.WriteEndElement();
                writer.WriteEndElement();

                #region PenaltyOutOption

                writer.WriteStartElement("PenaltyOutOption");

                writer.WriteStartElement("CountFilter");
                writer.WriteAttributeString("used", this.penaltyOutOption.isCountFilter.ToString());
                // limitcount is written only when the count filter is used, which matches the
                // loader, since it reads the value only then.
                if (this.penaltyOutOption.isCountFilter)
                {
                    writer.WriteAttributeString("limitcount", this.penaltyOutOption.countFilter.limitCount.ToString());
                }
                writer.WriteEndElement();

                writer.WriteStartElement("CommandFilterList");
                writer.WriteAttributeString("used", this.penaltyOutOption.isCommandFilter.ToString());
                if (this.penaltyOutOption.isCommandFilter)
                {
                    foreach (PenaltyOut po in this.penaltyOutOption.commandFilterList)
                    {
                        writer.WriteStartElement("CommandFilter");

                        writer.WriteAttributeString("limitcount", po.limitCount.ToString());
                        writer.WriteAttributeString("command", po.command);

                        writer.WriteEndElement();
                    }
                }
                writer.WriteEndElement();

                writer.WriteEndElement();

                #endregion

                #region シェアウェア化対応

                writer.WriteStartElement("ShareWare");
                if (this.shareCode != null)
                {
                    writer.WriteAttributeString("code", this.shareCode);

                    // A share code that has not been analysed yet, for example after
                    // deserialization, is analysed here because majorVersion is needed just below.
                    if (this.shareCodeAnalyze == null)
                    {
                        this.shareCodeAnalyze = ShareCodeUtils.shareCodeAnalyze(this.shareCode);
                    }
                }

                // Same rule as the loader: with no share code, or one below major version 6, trial
                // data is written, and it is created first if none exists yet.
                if (this.shareCode == null || shareCodeAnalyze.majorVersion < 6)
                {
                    if (this.trialCode == null)
                    {
                        // create
                        CodeLogic cl = new CodeLogic();
                        // Creating the trial sets all three fields on this instance: a new
                        // parameter, an end date fourteen days from now, and a code published from
                        // both. Saving therefore changes state, and later saves reuse the stored
                        // code.
                        this.trialParam = cl.createTrialParam();
                        this.trialDate = DateTime.Now.AddDays(14);
                        this.trialCode = cl.trialCodePublish(this.trialDate, this.trialParam);
                    }

                    // Writing both attributes keeps a saved 6.0 file clear of Code121, Code122 and
                    // Code999 when it is read again.
                    writer.WriteAttributeString("trialcode", this.trialCode);
                    writer.WriteAttributeString("trialparam", this.trialParam.ToString());
                }
                writer.WriteEndElement();

                #endregion

                // Environment is always written. With both paths null it becomes a self-closing
                // element, which the loader accepts without setting envFlag.
                writer.WriteStartElement("Environment");
                if (this.favoritePath != null)
                {
                    writer.WriteStartElement("Favorite");
                    writer.WriteAttributeString("path", this.favoritePath);
                    writer.WriteEndElement();
                }
                if (this.groupPath != null)
                {
                    writer.WriteStartElement("Group");
                    writer.WriteAttributeString("path", this.groupPath);
                    writer.WriteEndElement();
                }
                writer.WriteEndElement();

                #region NG

                // An empty NG list produces a self-closing NGList, which the loader accepts
                // without setting ngFlag.
                writer.WriteStartElement("NGList");

                foreach (NGInfo info in this.ngList.itemlist)
                {
                    writer.WriteStartElement("NGInfo");

                    // Only comment and id targets are written, and these are the only two the
                    // loader accepts when reading back.
                    switch (info.ngType)
                    {
                        case NGInfoType.comment:
                            writer.WriteAttributeString("target", "comment");
                            break;
                        case NGInfoType.id:
                            writer.WriteAttributeString("target", "id");
                            break;
                    }

                    writer.WriteAttributeString("text", info.text);

                    writer.WriteAttributeString("regexp", info.isRegExp.ToString());

                    writer.WriteEndElement();
                }

                writer.WriteEndElement();

                #endregion

                writer.WriteEndElement();
            }
            finally
            {
                // Flush and Close run even when writing fails, so the file can be left holding
                // only the part written so far.
                if (writer != null)
                {
                    writer.Flush();
                    writer.Close();
                }
            }
        }

        /// <summary>
        /// Checks for the same startup-directory file that loadFromFile() reads, without checking
        /// whether its content is valid.
        /// </summary>
        public bool IsOptionFileExist()
        {
            string fileName = DalvoDexUtils.getStartupPath() + "\\" + OptionInfo.option_file;
            return File.Exists(fileName);
        }

        /// <summary>
        /// loadFromFile resets _isload at its start and sets it true only after its read loop
        /// completes; the public setter lets callers override the value.
        /// </summary>
        bool _isload = false;
        public bool isLoadFile
        {
            get
            {
                return this._isload;
            }
            set
            {
                this._isload = value;
            }
        }

        /// <summary>
        /// commentColor is compared case-sensitively, so a value such as "Red" matches no case and
        /// returns white.
        /// </summary>
        public Color getOptionFontColor()
        {
            Color cl = Color.White;

            switch (this.commentColor)
            {
                case "white":
                    cl = Color.White;
                    break;
                case "red":
                    cl = Color.Red;
                    break;
                case "pink":
                    cl = Color.Pink;
                    break;
                case "orange":
                    cl = Color.Orange;
                    break;
                case "yellow":
                    cl = Color.Yellow;
                    break;
                case "green":
                    cl = Color.Green;
                    break;
                case "cyan":
                    cl = Color.Cyan;
                    break;
                case "blue":
                    cl = Color.Blue;
                    break;
                case "purple":
                    cl = Color.Purple;
                    break;
                case "black":
                    cl = Color.Black;
                    break;
            }

            return cl;
        }
    }
}
