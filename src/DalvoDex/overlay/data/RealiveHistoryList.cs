/*
 * Reads a history file in XML form into a tree of RealiveHistory entries, where categories hold
 * nested categories and histories. It can also copy each history's log files into a folder of its
 * own and count the histories in the tree. loadFromFile streams the XML once with XmlTextReader.
 * It tracks the current depth in nCount and keeps a stack of open categories, and checkElement
 * checks each element name against that depth. Boolean mode flags require child elements to sit
 * inside the right parent. A history, its RealiveInfo and its OverlayOptionInfo are built while
 * their start tags are read, and are attached to their parent only when the matching end tag
 * arrives. recreate and historyCount then walk the finished tree recursively.
 */
using System;
using System.Globalization;
using System.Collections.Generic;
using System.Linq;

using System.Windows.Forms;
using System.IO;
using System.Xml;

using Quarivex.lib.lib2ch;
using DalvoDex.overlay.utils;
using DalvoDex.overlay.NicoLiveAPI;
using System.Xml.Serialization;
using DalvoDex.player.utils;
using DalvoDex.player.data;

namespace DalvoDex.overlay.data
{
    /// <summary>
    /// Holds the top-level entries in historyList. Histories inside a category are reached only
    /// through that category's childs list.
    /// </summary>
    public class RealiveHistoryList
    {
        #region enum
        #endregion

        #region const
        /// <summary>
        /// File names as string constants. The loader below takes its path as a parameter and does
        /// not read these.
        /// </summary>
        public const string history_file = "dalvodex_history.xml";
        public const string player_history_file = "tcplayer_overlay_history.xml";
        /// <summary>
        /// Accepted values of the overlay element's positionmode attribute. The overlay handler
        /// maps each one to a PositionMode. Any other value leaves the position mode unchanged.
        /// </summary>
        public const string posmode_each = "each";
        public const string posmode_bothleft = "bothleft";
        public const string posmode_bothright = "bothright";
        public const string posmode_topfixed = "topfixed";
        public const string posmode_bottomfixed = "bottomfixed";
        /// <summary>
        /// Accepted values of the livemedia type attribute. The twitter value is also compared
        /// against element names, both in loadFromFile and in checkElement.
        /// </summary>
        public const string mediatype_2ch = "2ch";
        public const string mediatype_twitter = "twitter";
        public const string mediatype_nicojk = "nicojk";
        /// <summary>
        /// Accepted values of the niconico element's type attribute. Each one selects which
        /// NicoChannelListInfo class is created.
        /// </summary>
        public const string nico_channeltype_tv = "tv";
        public const string nico_channeltype_radio = "radio";
        public const string nico_channeltype_bs = "bs";
        /// <summary>
        /// Accepted values of the dalvodex type attribute. A missing type means normal. The font
        /// handler also compares against the normal value to pick the normal font size.
        /// </summary>
        public const string realivetype_normal = "normal";
        public const string realivetype_tcnote = "tcnote";
        public const string file_version_str = "4.0";
        #endregion

        #region members
        /// <summary>
        /// These are the format milestones that the loader compares FileVersion against: version 2
        /// requires dalvodex ids, and version 4 adds the 2ch board type.
        /// </summary>
        public decimal file_version_1 = 1m;
        public decimal file_version_2 = 2m;
        public decimal file_version_3 = 3m;
        public decimal file_version_3_5 = 3.5m;
        public decimal file_version_4 = 4m;

        /// <summary>
        /// The highest file version this loader accepts. A historylist version above 4 is rejected,
        /// and FileVersion starts at this value.
        /// </summary>
        public decimal file_version = 4m;

        /// <summary>
        /// Top-level entries only, appended as their end tags are read. loadFromFile never clears
        /// this list, so a second load adds to what is already there.
        /// </summary>
        public List<RealiveHistory> historyList { get; private set; }

        /// <summary>
        /// Looks up an entry by historyId with a linear scan of the top-level list only, so
        /// histories nested in categories are not found. On duplicate ids the first match wins. If
        /// nothing matches, the result is null.
        /// </summary>
        public RealiveHistory this[string historyId]
        {
            get
            {
                foreach (RealiveHistory item in historyList)
                {
                    // Equals is called on historyId, so a null key throws NullReferenceException
                    // when the list is not empty.
                    if (historyId.Equals(item.historyId))
                    {
                        return item;
                    }
                }

                return null;
            }
        }

        /// <summary>
        /// Set from the version attribute during loading, or to 1 when that attribute is missing.
        /// Later handlers read it to decide whether dalvodex ids are required and whether boardtype
        /// is read.
        /// </summary>
        public decimal FileVersion { get; set; }

        /// <summary>
        /// Supplied by the constructor. recreate takes liveCommentPath from its overlayOption to
        /// build the target folder.
        /// </summary>
        public OptionInfo optionInfo { get; set; }
        #endregion

        #region constructors
        /// <summary>
        /// Starts with an empty list, FileVersion at the newest supported version and an empty
        /// overlayFile. Entries come from loadFromFile.
        /// </summary>
        public RealiveHistoryList(OptionInfo optionInfo)
        {
            this.historyList = new List<RealiveHistory>();
            this.FileVersion = this.file_version;

            this.overlayFile = "";
            this.optionInfo = optionInfo;
        }
        #endregion

        #region ユニークチェック
        /// <summary>
        /// Returns false as soon as any realive entry anywhere below category has the historyId
        /// realiveId. Otherwise it returns true, including for a category with no children. Nested
        /// categories are searched depth-first.
        /// </summary>
        private bool isRealiveIdCheck(RealiveHistory category, string realiveId)
        {
            bool result = true;

            foreach (RealiveHistory item in category.childs)
            {
                switch (item.dataType)
                {
                    case RealiveDataType.category:

                        // The recursive result replaces result. A match found in a subcategory
                        // therefore ends the loop through the break below, and a miss lets the
                        // scan continue.
                        result = this.isRealiveIdCheck(item, realiveId);

                        break;
                    case RealiveDataType.realive:

                        // realiveId must not be null when a realive child is reached, because
                        // Equals is called on it.
                        if (realiveId.Equals(item.historyId))
                        {
                            result = false;
                        }

                        break;
                    default:

                        break;
                }

                // Stops at the first duplicate, so the rest of the tree is not searched once an id
                // has been found in use.
                if (!result)
                {
                    break;
                }
            }

            return result;
        }
        #endregion

        #region 対象ファイル
        /// <summary>
        /// Set to an empty string by the constructor.
        /// </summary>
        public string overlayFile { get; set; }
        #endregion
        #region loadFromFile
        /// <summary>
        /// ファイルから
        /// </summary>
        /// <param name="filename"></param>
        public void loadFromFile(string filename)
        {
            // Parses the whole file and appends entries to historyList. Any problem throws an
            // Exception whose message names the element or error code. Entries whose end tags were
            // already read stay in historyList when that happens. strWork holds each attribute
            // value just read.
            string strWork;

            // Each flag is true only between the start and end tags of its element: livemedia,
            // overlay, filelist, viewOption, liveMediaOption, NGList and graphViewOption. Child
            // elements check the flag to prove they sit inside that parent.
            bool mediaMode = false;
            bool overlayMode = false;
            bool filesMode = false;
            bool comentViewMode = false;
            bool mediaOptionMode = false;
            bool isNG = false;
            bool isGraph = false;

            string filelistType;
            // Counts file entries under the current filelist that were skipped because they were
            // already listed or missing on disk. It shifts the index comparison used for inserting
            // files.
            int errCount = 0;

            // Objects under construction. real_info lives from a dalvodex start tag to its end
            // tag, and history from a history start tag to its end tag. category is only a scratch
            // reference; the open categories themselves live in categoryHistories.
            RealiveInfo real_info = null;
            RealiveHistory history = null;
            RealiveHistory category = null;

            // Built between the optionInfo start and end tags and then handed to the current
            // history.
            OverlayOptionInfo opInfo = null;
            // Defaults to net so that a file with no livemedia boardtype, or of a version below 4,
            // still builds 2ch board info and options.
            Board2chType boardType = Board2chType.net;

            // Declared outside try so that the finally block can close whatever reader was opened.
            XmlTextReader reader = null;

            // Depth of the current element, with historylist at 1. It goes up on every start tag
            // and down on every end tag, or at once for an empty element.
            int nCount = 0;

            // Stack of open category elements, innermost last. Its top is the parent for new
            // histories and categories, and its size is passed to checkElement.
            List<RealiveHistory> categoryHistories = new List<RealiveHistory>();
            // Collects the RealiveInfo objects from dalvodex elements that have no id, which is
            // allowed only below file version 2.
            List<RealiveInfo> realiveInfos = new List<RealiveInfo>();

            try
            {
                // A missing file is reported as an exception rather than as an empty list.
                if (!File.Exists(filename))
                {
                    throw new Exception("実況履歴ファイルがありません。");
                }

                reader = new XmlTextReader(filename);
                // With no resolver, external DTDs or entities named in the file are not fetched.
                reader.XmlResolver = null;

                // xmlドキュメント解析開始
                reader.Read();

                // 要素(Element)の解析
                while (reader.Read())
                {

                    // ノードの型を判断する。(開始タグ、終了タグなど)
                    switch (reader.NodeType)
                    {
                        // (2-1)開始タグを見つけた場合
                        case XmlNodeType.Element:

                            // The depth is raised before checkElement, so the new element is
                            // checked at its own level.
                            nCount++;

                            // categoryHistories.Count is taken before a category element pushes
                            // itself. checkElement therefore sees only the enclosing categories.
                            if (!this.checkElement(reader, nCount, categoryHistories.Count))
                            {
                                throw new Exception("実況履歴ファイル不正(Code001)");
                            }

                            // Only historylist carries a version. Its start tag always comes
                            // first, because checkElement allows nothing else at depth 1.
                            if (reader.LocalName.Equals("historylist"))
                            {
                                strWork = reader.GetAttribute("version");

                                if (strWork != null && strWork.Length > 0)
                                {
                                    // The version is fixed text such as "3.5", so it is read with
                                    // the invariant culture's decimal point. A parse failure
                                    // surfaces as the FormatException itself, not as a message
                                    // from this method.
                                    this.FileVersion = decimal.Parse(strWork, CultureInfo.InvariantCulture);

                                    // For example, version 3.5 passes and version 4.5 is refused,
                                    // because 4.5 is above file_version.
                                    if (this.FileVersion > this.file_version)
                                    {
                                        throw new Exception("このバージョンではサポートしていない実況履歴ファイルです。");
                                    }
                                }
                                else
                                {
                                    // A missing or empty version attribute marks the file as the
                                    // oldest format.
                                    this.FileVersion = this.file_version_1;
                                }
                            }
                            // category要素
                            else if (reader.LocalName.Equals("category"))
                            {
                                // A category needs a name that is not blank. Whitespace alone is
                                // rejected.
                                strWork = reader.GetAttribute("name");

                                if (strWork == null || strWork.Trim().Length == 0)
                                {
                                    throw new Exception("name不正");
                                }

                                category = new RealiveHistory(strWork);

                                if (categoryHistories.Count > 0)
                                {
                                    // Links the new category to its enclosing category, when there
                                    // is one, before it is pushed as the new innermost one.
                                    category.category = categoryHistories[categoryHistories.Count - 1];
                                }

                                // The category joins its parent's childs, or historyList, only
                                // when its end tag is read (or at once if the element is empty).
                                categoryHistories.Add(category);

                            }
                            // 履歴要素
                            else if (reader.LocalName.Equals("history"))
                            {
                                // A fresh entry for each history element. The elements that follow
                                // refer to it until its end tag sets it back to null.
                                history = new RealiveHistory();

                                history.isLoad = true;

                                strWork = reader.GetAttribute("id");
                                // The id is required and must not be blank. It is the key used by
                                // the indexer, by isRealiveIdCheck and for the folder that
                                // recreate creates.
                                if (strWork == null || strWork.Trim().Length == 0)
                                {
                                    throw new Exception("id不正");
                                }
                                history.historyId = strWork;

                                strWork = reader.GetAttribute("name");

                                // The history records its innermost open category, if any. It is
                                // added to that category's childs on its end tag.
                                if (categoryHistories.Count > 0)
                                {
                                    history.category = categoryHistories[categoryHistories.Count - 1];
                                }

                            }
                            // live要素
                            else if (reader.LocalName.Equals("live"))
                            {
                                // live, filelist, file and dalvodex may appear only inside a
                                // history. A stray element is rejected with the code shown.
                                if (history == null)
                                {
                                    throw new Exception("実況履歴ファイル不正(Code011)");

                                }

                                // Both start and end are required. DateTime.Parse uses the current
                                // culture, and a missing attribute or text that cannot be parsed
                                // becomes the start or end error message.
                                strWork = reader.GetAttribute("start");
                                try
                                {
                                    history.startDate = DateTime.Parse(strWork);
                                }
                                catch (Exception)
                                {
                                    throw new Exception("live:startの値不正");

                                }


                                strWork = reader.GetAttribute("end");
                                try
                                {
                                    history.endDate = DateTime.Parse(strWork);
                                }
                                catch (Exception)
                                {
                                    throw new Exception("live:endの値不正");

                                }



                            }
                            else if (reader.LocalName.Equals("filelist"))
                            {
                                // Opens the file section of the current history. errCount restarts
                                // so that skips from an earlier filelist do not shift this list's
                                // indexes.
                                if (history == null)
                                {
                                    throw new Exception("実況履歴ファイル不正(Code021)");
                                }

                                filesMode = true;
                                errCount = 0;

                                strWork = reader.GetAttribute("filetype");

                                // The allowed log format depends on the media that the dalvodex
                                // section of this history already set. This relies on dalvodex
                                // coming before filelist in the file. A missing filetype falls
                                // back to dat for 2ch and xml for the others.
                                if (history.realiveInfo.liveMedia.media == LiveMediaEnum.live2ch)
                                {
                                    // For 2ch only dat is accepted, and a blank filetype becomes
                                    // dat.
                                    if (strWork == null || strWork.Trim().Length == 0)
                                    {
                                        strWork = "dat";
                                    }
                                    else
                                    {
                                        if (!"dat".Equals(strWork))
                                        {
                                            throw new Exception("実況履歴ファイル不正(Code022)");
                                        }
                                    }
                                    history.fileType = strWork;
                                }
                                else if (history.realiveInfo.liveMedia.media == LiveMediaEnum.twitter)
                                {
                                    // For twitter, xml or json are accepted, and a blank filetype
                                    // becomes xml.
                                    if (strWork == null || strWork.Trim().Length == 0)
                                    {
                                        strWork = "xml";
                                    }
                                    else
                                    {
                                        if (!"xml".Equals(strWork) && !"json".Equals(strWork))
                                        {
                                            throw new Exception("実況履歴ファイル不正(Code023)");
                                        }
                                    }
                                    history.fileType = strWork;
                                }
                                else if (history.realiveInfo.liveMedia.media == LiveMediaEnum.liveNico)
                                {
                                    // For niconico only xml is accepted, and a blank filetype
                                    // becomes xml. For any other media no fileType is set.
                                    if (strWork == null || strWork.Trim().Length == 0)
                                    {
                                        strWork = "xml";
                                    }
                                    else
                                    {
                                        if (!"xml".Equals(strWork))
                                        {
                                            throw new Exception("実況履歴ファイル不正(Code024)");
                                        }
                                    }
                                    history.fileType = strWork;
                                }
                            }
                            else if (reader.LocalName.Equals("file"))
                            {
                                if (history == null)
                                {
                                    throw new Exception("実況履歴ファイル不正(Code031)");
                                }

                                // A file must sit inside an open filelist. filesMode is cleared on
                                // the filelist end tag.
                                if (!filesMode)
                                {
                                    throw new Exception("実況履歴ファイル不正(Code032)");
                                }



                                // Both index and name are required and must not be blank. The
                                // index must parse as an int, or the catch below turns the failure
                                // into the file:index error.
                                strWork = reader.GetAttribute("index");
                                if (strWork == null || strWork.Trim().Length == 0)
                                {
                                    throw new Exception("file:index不正");
                                }

                                string fileName = reader.GetAttribute("name");
                                if (fileName == null || fileName.Trim().Length == 0)
                                {
                                    throw new Exception("file:name不正");

                                }


                                try
                                {
                                    int fileIndex = int.Parse(strWork);

                                    // A name already in the list, or a path not on disk, is
                                    // skipped and counted in errCount. Missing log files therefore
                                    // drop out without failing the load.
                                    if (history.fileList.Contains(fileName))
                                    {
                                        errCount++;
                                        // ファイル登録されて存在していたら何もしない
                                    }
                                    else if (File.Exists(fileName))
                                    {
                                        // ファイル登録されていなくて、存在していたら
                                        if (history.fileList.Count - errCount > fileIndex)
                                        {
                                            // The index minus earlier skips decides the position.
                                            // For example, if file 2 is read first it is added at
                                            // position 0 and the count becomes 1. File 0 then
                                            // comes next, and because 1 - 0 > 0 it is inserted at
                                            // 0, so the list ends in index order.
                                            history.fileList.Insert(fileIndex, fileName);
                                        }
                                        else
                                        {
                                            history.fileList.Add(fileName);


                                        }
                                        fileIndex -= errCount;


                                    }
                                    else
                                    {
                                        // ファイルがない場合
                                        errCount++;
                                    }

                                }
                                catch (Exception)
                                {
                                    throw new Exception("file:index不正");
                                }

                            }
                            else if (reader.LocalName.Equals("dalvodex"))
                            {
                                // A dalvodex must sit inside a history. A new RealiveInfo is
                                // started for it and is given to the history only on the dalvodex
                                // end tag.
                                if (history == null)
                                {
                                    throw new Exception("実況履歴ファイル不正(Code041)");
                                }

                                real_info = new RealiveInfo();

                                strWork = reader.GetAttribute("id");


                                if (strWork == null || strWork.Trim().Length == 0)
                                {

                                    // From file version 2 on, every dalvodex must carry an id.
                                    // Version 1 files may omit it.
                                    if (this.FileVersion >= this.file_version_2)
                                    {
                                        throw new Exception("実況履歴ファイル不正(Code042)");
                                    }
                                    else
                                    {
                                        realiveInfos.Add(real_info);
                                    }
                                }

                                // The id is stored as read, so in a version 1 file it may be null
                                // or empty.
                                real_info.Id = strWork;

                                strWork = reader.GetAttribute("name");
                                real_info.RealiveName = strWork;

                                strWork = reader.GetAttribute("type");
                                // A missing type means normal. Any value other than normal or
                                // tcnote fails with Code043.
                                if (strWork != null)
                                {
                                    if (realivetype_normal.Equals(strWork))
                                    {
                                        real_info.realiveType = RealiveType.normal;
                                    }
                                    else if (realivetype_tcnote.Equals(strWork))
                                    {
                                        real_info.realiveType = RealiveType.tcnote;
                                    }
                                    else
                                    {
                                        throw new Exception("実況履歴ファイル不正(Code043)");

                                    }
                                }
                                else
                                {
                                    real_info.realiveType = RealiveType.normal;
                                }

                                if (real_info.realiveType == RealiveType.tcnote)
                                {
                                    // TCNoteの場合は追加情報を取得

                                    strWork = reader.GetAttribute("tcnoteid");
                                    // tcnote entries must carry a tcnoteid attribute. Only a
                                    // missing one is rejected; an empty value is accepted.
                                    if (strWork == null)
                                    {
                                        throw new Exception("実況履歴ファイル不正(Code044)");
                                    }

                                    real_info.tcNoteId = strWork;

                                }

                            }
                            // realive要素
                            else if (reader.LocalName.Equals("realive"))
                            {

                                // realive, application and diff all write into real_info, so they
                                // must come between a dalvodex start tag and its end tag.
                                if (real_info == null)
                                {
                                    throw new Exception("実況履歴ファイル不正(Code051)");
                                }

                                // setdate is optional, but when it is present it must be true or
                                // false as read by bool.Parse.
                                strWork = reader.GetAttribute("setdate");
                                if (strWork != null)
                                {
                                    try
                                    {
                                        real_info.appInfo.liveDateFlag = bool.Parse(strWork);
                                    }
                                    catch (Exception )
                                    {
                                        throw new Exception("realive:setdateの値不正");

                                    }
                                }

                                // date is required. A missing attribute or unparseable text fails
                                // with the realive:date message.
                                strWork = reader.GetAttribute("date");
                                try
                                {
                                    real_info.appInfo.liveDate = DateTime.Parse(strWork);
                                }
                                catch (Exception)
                                {
                                    throw new Exception("realive:dateの値不正");

                                }

                                // isEndDate defaults to false. When it is true, endDate must also
                                // parse as a date.
                                strWork = reader.GetAttribute("isEndDate");
                                if (strWork != null)
                                {
                                    try
                                    {
                                        real_info.appInfo.isEndDate = bool.Parse(strWork);
                                    }
                                    catch (Exception)
                                    {
                                        throw new Exception("実況履歴ファイル不正(Code074)");
                                    }
                                }
                                else
                                {
                                    real_info.appInfo.isEndDate = false;
                                }


                                if (real_info.appInfo.isEndDate)
                                {
                                    strWork = reader.GetAttribute("endDate");
                                    try
                                    {
                                        real_info.appInfo.endDate = DateTime.Parse(strWork);
                                    }
                                    catch (Exception)
                                    {
                                        throw new Exception("実況履歴ファイル不正(Code075)");
                                    }

                                }
                            }
                            // application要素
                            else if (reader.LocalName.Equals("application"))
                            {
                                if (real_info == null)
                                {
                                    throw new Exception("実況履歴ファイル不正(Code061)");
                                }

                                strWork = reader.GetAttribute("filename");
                                // filename and args are stored as read. Either may be null if the
                                // attribute is missing.
                                real_info.appInfo.AppPath = strWork;


                                strWork = reader.GetAttribute("args");
                                real_info.appInfo.Args = strWork;

                            }
                            // overlay要素
                            else if (reader.LocalName.Equals("overlay"))
                            {
                                strWork = reader.GetAttribute("positionmode");

                                if (posmode_each.Equals(strWork))
                                {
                                    real_info.appInfo.positionMode = PositionMode.targetLeftTopRightBottom;
                                }
                                else if (posmode_bothleft.Equals(strWork))
                                {
                                    real_info.appInfo.positionMode = PositionMode.targetBothLeftTop;
                                }
                                else if (posmode_bothright.Equals(strWork))
                                {
                                    real_info.appInfo.positionMode = PositionMode.targetBothRightBottom;
                                }
                                else if (posmode_topfixed.Equals(strWork))
                                {
                                    real_info.appInfo.positionMode = PositionMode.targetTopFixed;
                                }
                                else if (posmode_bottomfixed.Equals(strWork))
                                {
                                    real_info.appInfo.positionMode = PositionMode.targetBottomFixed;
                                }

                                // Lets the diff elements that follow know they sit inside overlay.
                                // The flag is cleared on the overlay end tag.
                                overlayMode = true;
                            }
                            // diff要素
                            else if (reader.LocalName.Equals("diff"))
                            {
                                if (real_info == null)
                                {
                                    throw new Exception("実況履歴ファイル不正(Code071)");
                                }

                                // diff must be inside overlay, and each of left, top, right and
                                // bottom must be an int, or a message naming that side is thrown.
                                if (!overlayMode)
                                {
                                    throw new Exception("実況履歴ファイル不正(Code072)");
                                }

                                strWork = reader.GetAttribute("left");
                                try
                                {
                                    real_info.appInfo.diffLeft = int.Parse(strWork);
                                }
                                catch (Exception)
                                {
                                    throw new Exception("diff:leftの値不正");
                                }

                                strWork = reader.GetAttribute("top");
                                try
                                {
                                    real_info.appInfo.diffTop = int.Parse(strWork);
                                }
                                catch (Exception)
                                {
                                    throw new Exception("diff:topの値不正");
                                }


                                strWork = reader.GetAttribute("right");
                                try
                                {
                                    real_info.appInfo.diffRight = int.Parse(strWork);
                                }
                                catch (Exception)
                                {
                                    throw new Exception("diff:rightの値不正");
                                }


                                strWork = reader.GetAttribute("bottom");
                                try
                                {
                                    real_info.appInfo.diffBottom = int.Parse(strWork);
                                }
                                catch (Exception)
                                {
                                    throw new Exception("diff:bottomの値不正");
                                }

                            }
                            // livemedia要素
                            else if (reader.LocalName.Equals("livemedia"))
                            {
                                // livemedia sets the media kind that filelist later reads to
                                // choose its filetype. An unknown type fails.
                                if (real_info == null)
                                {
                                    throw new Exception("実況履歴ファイル不正(Code081)");
                                }

                                strWork = reader.GetAttribute("type");
                                if (mediatype_2ch.Equals(strWork))
                                {
                                    real_info.liveMedia.media = LiveMediaEnum.live2ch;

                                    // boardtype is read only from version 4 files and must be net,
                                    // open or sc. Older files always use net.
                                    if (this.FileVersion >= this.file_version_4)
                                    {
                                        strWork = reader.GetAttribute("boardtype");

                                        if ("net".Equals(strWork))
                                        {
                                            // boardType is also kept across elements: the live2ch
                                            // Board2chInfo and the media2ch option block read it
                                            // later, so livemedia must come before both.
                                            boardType = Board2chType.net;
                                        }
                                        else if ("open".Equals(strWork))
                                        {
                                            boardType = Board2chType.open;

                                        }
                                        else if ("sc".Equals(strWork))
                                        {
                                            boardType = Board2chType.sc;

                                        }
                                        else
                                        {
                                            throw new Exception("実況ファイル不正(Code102)");

                                        }
                                    }
                                    else
                                    {
                                        boardType = Board2chType.net;
                                    }
                                    real_info.liveMedia.boardType = boardType;


                                }
                                else if (mediatype_twitter.Equals(strWork))
                                {
                                    real_info.liveMedia.media = LiveMediaEnum.twitter;
                                }
                                else if (mediatype_nicojk.Equals(strWork))
                                {
                                    real_info.liveMedia.media = LiveMediaEnum.liveNico;
                                }
                                else
                                {
                                    throw new Exception("livemedia:typeの値不正");
                                }

                                // Allows the live2ch, twitter and niconico children, which are
                                // only accepted while this flag is set.
                                mediaMode = true;
                            }
                            // live2ch要素
                            else if (reader.LocalName.Equals("live2ch"))
                            {
                                if (real_info == null)
                                {
                                    throw new Exception("実況履歴ファイル不正(Code091)");
                                }

                                // live2ch must be inside livemedia. regexp is required as a
                                // boolean.
                                if (!mediaMode)
                                {
                                    throw new Exception("実況履歴ファイル不正(Code092)");
                                }

                                strWork = reader.GetAttribute("regexp");
                                try
                                {
                                    real_info.liveMedia.useRegExp = bool.Parse(strWork);
                                }
                                catch (Exception)
                                {
                                    throw new Exception("live2ch:regexpの値不正");
                                }

                                strWork = reader.GetAttribute("threadname");
                                real_info.liveMedia.thread = strWork;

                                string name = reader.GetAttribute("boardname");

                                string url = reader.GetAttribute("boardurl");



                                // The board uses the boardType kept from livemedia, so a version 4
                                // file with boardtype sc yields an sc board here.
                                real_info.liveMedia.boardInfo = new Board2chInfo(name, url, boardType);

                            }
                            // twitter要素
                            else if (reader.LocalName.Equals(mediatype_twitter))
                            {
                                // The twitter child stores only its hash attribute, which may be
                                // null.
                                if (real_info == null)
                                {
                                    throw new Exception("実況履歴ファイル不正(Code101)");
                                }

                                if (!mediaMode)
                                {
                                    throw new Exception("実況履歴ファイル不正(Code102)");

                                }

                                strWork = reader.GetAttribute("hash");
                                real_info.liveMedia.HashTag = strWork;


                            }
                            else if (reader.LocalName.Equals("niconico"))
                            {
                                // niconico must be inside livemedia. Its type picks the channel
                                // class: tv, radio or bs.
                                if (real_info == null)
                                {
                                    throw new Exception("実況ファイル不正(Code111)");

                                }

                                if (!mediaMode)
                                {
                                    throw new Exception("実況ファイル不正(Code112)");
                                }

                                strWork = reader.GetAttribute("type");


                                NicoChannelListInfo target = null;
                                if (nico_channeltype_tv.Equals(strWork))
                                {
                                    target = new NicoChannelListInfo();
                                }
                                else if (nico_channeltype_radio.Equals(strWork))
                                {
                                    target = new NicoRadioChannelListInfo();
                                }
                                else if (nico_channeltype_bs.Equals(strWork))
                                {
                                    target = new NicoBsChannelListInfo();
                                }
                                else
                                {
                                    throw new Exception("実況ファイル不正(Code113)");
                                }

                                // id and no are required ints and fail with Code114 and Code115.
                                // name and videoId are stored as read.
                                strWork = reader.GetAttribute("id");
                                try
                                {
                                    target.channelId = int.Parse(strWork);
                                }
                                catch (Exception)
                                {
                                    throw new Exception("実況ファイル不正(Code114)");
                                }

                                strWork = reader.GetAttribute("no");
                                try
                                {
                                    target.no = int.Parse(strWork);
                                }
                                catch (Exception)
                                {
                                    throw new Exception("実況ファイル不正(Code115)");
                                }

                                strWork = reader.GetAttribute("name");
                                target.channelName = strWork;

                                strWork = reader.GetAttribute("videoId");
                                target.videoId = strWork;


                                // The cast relies on channelType being radio only for the radio
                                // class created above.
                                if (target.channelType == NicoChannelType.radio)
                                {
                                    strWork = reader.GetAttribute("radikoId");
                                    ((NicoRadioChannelListInfo)target).radikoId = strWork;

                                }

                                real_info.liveMedia.channelListInfo = target;

                            }
                            // コメント表示周りオプション
                            else if (reader.LocalName.Equals("optionInfo"))
                            {
                                // optionInfo must be inside a history. Each one starts a fresh
                                // OverlayOptionInfo, which replaces the history's options on its
                                // end tag.
                                if (history == null)
                                {
                                    throw new Exception("実況履歴ファイル不正(Code121)");

                                }
                                opInfo = new OverlayOptionInfo();

                            }
                            // コメント表示周りオプション-ビュー周りオプション
                            else if (reader.LocalName.Equals("viewOption"))
                            {
                                if (opInfo == null)
                                {
                                    throw new Exception("実況履歴ファイル不正(Code131)");

                                }

                                // Allows the font, commentSpeed, upDownViewTime, commentColor and
                                // commentShadow children, which require this flag.
                                comentViewMode = true;
                            }
                            // フォント
                            else if (reader.LocalName.Equals("font"))
                            {
                                if (opInfo == null)
                                {
                                    throw new Exception("実況履歴ファイル不正(Code141)");

                                }

                                if (!comentViewMode)
                                {
                                    throw new Exception("実況履歴ファイル不正(Code142)");

                                }

                                // Any type other than small, normal or large is ignored. Sizes are
                                // parsed with decimal.Parse in the current culture.
                                strWork = reader.GetAttribute("type");
                                if ("small".Equals(strWork))
                                {
                                    opInfo.smallFont = reader.GetAttribute("name");
                                    strWork = reader.GetAttribute("size");
                                    try
                                    {
                                        opInfo.smallSize = decimal.Parse(strWork);

                                        // Out-of-range or unparseable sizes fall back instead of
                                        // failing. A small size of 60 becomes 12, and the normal
                                        // and large defaults are 20 and 28. The allowed range is 6
                                        // to 50.
                                        if (opInfo.smallSize < 6 ||
                                            opInfo.smallSize > 50)
                                        {
                                            opInfo.smallSize = 12;
                                        }

                                    }
                                    catch (Exception)
                                    {
                                        opInfo.smallSize = 12;
                                    }
                                }
                                else if (realivetype_normal.Equals(strWork))
                                {
                                    opInfo.normalFont = reader.GetAttribute("name");
                                    strWork = reader.GetAttribute("size");
                                    try
                                    {
                                        opInfo.normalSize = decimal.Parse(strWork);
                                        if (opInfo.normalSize < 6 ||
                                            opInfo.normalSize > 50)
                                        {
                                            opInfo.normalSize = 20;
                                        }

                                    }
                                    catch (Exception )
                                    {
                                        opInfo.normalSize = 20;
                                    }
                                }
                                else if ("large".Equals(strWork))
                                {
                                    opInfo.largeFont = reader.GetAttribute("name");
                                    strWork = reader.GetAttribute("size");
                                    try
                                    {
                                        opInfo.largeSize = decimal.Parse(strWork);
                                        if (opInfo.largeSize < 6 ||
                                            opInfo.largeSize > 50)
                                        {
                                            opInfo.largeSize = 28;
                                        }

                                    }
                                    catch (Exception)
                                    {
                                        opInfo.largeSize = 28;
                                    }
                                }

                            }
                            // 速度
                            else if (reader.LocalName.Equals("commentSpeed"))
                            {
                                if (opInfo == null)
                                {
                                    throw new Exception("実況履歴ファイル不正(Code151)");

                                }

                                if (!comentViewMode)
                                {
                                    throw new Exception("実況履歴ファイル不正(Code152)");
                                }

                                strWork = reader.GetAttribute("rate");
                                try
                                {
                                    // The rate must lie between 20 and 500. A rate of 10, or one
                                    // that cannot be parsed, becomes 100.
                                    opInfo.commentSpeed = decimal.Parse(strWork);

                                    if (opInfo.commentSpeed < 20 ||
                                        opInfo.commentSpeed > 500)
                                    {
                                        opInfo.commentSpeed = 100;
                                    }


                                }
                                catch (Exception )
                                {
                                    opInfo.commentSpeed = 100;
                                }
                            }
                            // 上下ビュー
                            else if (reader.LocalName.Equals("upDownViewTime"))
                            {
                                if (opInfo == null)
                                {
                                    throw new Exception("実況履歴ファイル不正(Code181)");

                                }

                                if (!comentViewMode)
                                {
                                    throw new Exception("実況履歴ファイル不正(Code182)");
                                }

                                strWork = reader.GetAttribute("time");
                                try
                                {
                                    // Values outside 1 to 10 become
                                    // OverlayOptionInfo.defalutUpdownViewTime. Unlike the sizes
                                    // and speed, text that cannot be parsed fails the load with
                                    // Code183.
                                    opInfo.upDownViewTime = decimal.Parse(strWork);

                                    if (opInfo.upDownViewTime < 1 ||
                                        opInfo.upDownViewTime > 10)
                                    {
                                        opInfo.upDownViewTime = OverlayOptionInfo.defalutUpdownViewTime;
                                    }
                                }
                                catch (Exception )
                                {
                                    throw new Exception("実況履歴ファイル不正(Code183)");

                                }
                            }
                            // 色
                            else if (reader.LocalName.Equals("commentColor"))
                            {
                                if (opInfo == null)
                                {
                                    throw new Exception("実況履歴ファイル不正(Code161)");

                                }

                                if (!comentViewMode)
                                {
                                    throw new Exception("実況履歴ファイル不正(Code162)");
                                }

                                strWork = reader.GetAttribute("value");
                                // Comment and graph colours must pass DalvoDexUtils.checkColor,
                                // or the load fails.
                                if (!DalvoDexUtils.checkColor(strWork))
                                {
                                    throw new Exception("実況履歴ファイル不正(Code163)");
                                }

                                opInfo.commentColor = strWork;
                            }
                            // 影
                            else if (reader.LocalName.Equals("commentShadow"))
                            {
                                if (!comentViewMode)
                                {
                                    throw new Exception("実況履歴ファイル不正(Code171)");
                                }

                                // The shadow value must be a boolean, or Code172 is thrown.
                                strWork = reader.GetAttribute("value");
                                try
                                {
                                    opInfo.commentShadow = bool.Parse(strWork);
                                }
                                catch (Exception)
                                {
                                    throw new Exception("実況履歴ファイル不正(Code172)");


                                }

                            }
                            // 媒体固有オプション
                            else if (reader.LocalName.Equals("liveMediaOption"))
                            {
                                if (opInfo == null)
                                {
                                    throw new Exception("実況履歴ファイル不正(Code191)");

                                }

                                // Allows media2ch, twitterOption and asciiArtView, which require
                                // this flag.
                                mediaOptionMode = true;
                            }
                            // 2chオプション
                            else if (reader.LocalName.Equals("media2ch"))
                            {
                                if (opInfo == null)
                                {
                                    throw new Exception("実況履歴ファイル不正(Code201)");

                                }

                                if (!mediaOptionMode)
                                {
                                    throw new Exception("実況履歴ファイル不正(Code202)");
                                }

                                // The new Option2ch goes into the slot chosen by the board type
                                // that livemedia read last: net, open or sc.
                                Option2ch info = new Option2ch();
                                info.boardType = boardType;

                                switch (boardType)
                                {
                                    case Board2chType.net:

                                        opInfo.option2chnet = info;

                                        break;
                                    case Board2chType.open:

                                        opInfo.optionOpen2ch = info;
                                        break;
                                    case Board2chType.sc:

                                        opInfo.option2chsc = info;
                                        break;
                                    default:

                                        break;
                                }

                                strWork = reader.GetAttribute("nextRes");
                                try
                                {
                                    // A missing or invalid nextRes gives 900, and a missing or
                                    // invalid interval gives 5000.
                                    info.nextListViewPos = int.Parse(strWork);
                                }
                                catch (Exception)
                                {
                                    info.nextListViewPos = 900;
                                }

                                strWork = reader.GetAttribute("interval");
                                try
                                {
                                    info.TimeLineInterval = int.Parse(strWork);
                                }
                                catch (Exception)
                                {
                                    info.TimeLineInterval = 5000;
                                }

                                strWork = reader.GetAttribute("range");

                                try
                                {
                                    // An invalid or missing range is ignored, and TimeLineRange
                                    // keeps the value Option2ch started with.
                                    int range = int.Parse(strWork);
                                    info.TimeLineRange = range;
                                }
                                catch (Exception)
                                {
                                    //not use
                                }

                                // A missing autoSelectMode means none. Any value other than
                                // newest, oldest, most or fewest fails with Code231.
                                strWork = reader.GetAttribute("autoSelectMode");
                                if (strWork == null)
                                {
                                    info.autoThreadSelectMode = AutoThreadSelectMode.none;
                                }
                                else if ("newest".Equals(strWork))
                                {
                                    info.autoThreadSelectMode = AutoThreadSelectMode.newest;
                                }
                                else if ("oldest".Equals(strWork))
                                {
                                    info.autoThreadSelectMode = AutoThreadSelectMode.oldest;
                                }
                                else if ("most".Equals(strWork))
                                {
                                    info.autoThreadSelectMode = AutoThreadSelectMode.most;
                                }
                                else if ("fewest".Equals(strWork))
                                {
                                    info.autoThreadSelectMode = AutoThreadSelectMode.fewest;
                                }
                                else
                                {
                                    throw new Exception("実況履歴ファイル不正(Code231)");
                                }

                            }
                            // twitterオプション
                            else if (reader.LocalName.Equals("twitterOption"))
                            {
                                if (opInfo == null)
                                {
                                    throw new Exception("実況履歴ファイル不正(Code211)");

                                }

                                if (!mediaOptionMode)
                                {
                                    throw new Exception("実況履歴ファイル不正(Code212)");
                                }

                                strWork = reader.GetAttribute("interval");
                                try
                                {
                                    // interval defaults to 1000 when it is missing or invalid. An
                                    // invalid range leaves TimeLineRange as it was.
                                    opInfo.twitter.TimeLineInterval = int.Parse(strWork);
                                }
                                catch (Exception)
                                {
                                    opInfo.twitter.TimeLineInterval = 1000;
                                }

                                strWork = reader.GetAttribute("range");

                                try
                                {
                                    int range = int.Parse(strWork);
                                    opInfo.twitter.TimeLineRange = range;
                                }
                                catch (Exception)
                                {
                                    //not use
                                }

                            }
                            // asciiArtオプション
                            else if (reader.LocalName.Equals("asciiArtView"))
                            {
                                if (!mediaOptionMode)
                                {
                                    throw new Exception("実況履歴ファイル不正(Code221)");
                                }

                                // Every asciiArtView attribute is optional. Values that cannot be
                                // parsed are ignored, and AAChar is stored as read, even when it
                                // is null.
                                strWork = reader.GetAttribute("sethidden");
                                try
                                {
                                    opInfo.realive.NotVisibleAAFlag = bool.Parse(strWork);
                                }
                                catch (Exception )
                                {

                                    // not use
                                }


                                opInfo.realive.AAChars = reader.GetAttribute("AAChar");


                                strWork = reader.GetAttribute("AACount");
                                try
                                {
                                    opInfo.realive.LeastAACharCount = int.Parse(strWork);
                                }
                                catch (Exception )
                                {

                                    // not use
                                }
                            }

                            // NGリスト要素
                            else if (reader.LocalName.Equals("NGList"))
                            {

                                if (history == null)
                                {
                                    throw new Exception("実況履歴ファイル不正(Code261)");

                                }

                                // Each NGList starts a new list on the current history, replacing
                                // any list it had. NGInfo children are only accepted while isNG is
                                // set.
                                isNG = true;


                                history.ngList = new List<NGInfo>();
                            }
                            // NGInfo
                            else if (reader.LocalName.Equals("NGInfo"))
                            {
                                if (!isNG)
                                {
                                    throw new Exception("オプションファイル不正(Code271)");
                                }

                                NGInfo target = new NGInfo();

                                // type must be id or comment, text must not be blank, and regexp
                                // must be a boolean. Otherwise codes 272 to 274 are thrown.
                                strWork = reader.GetAttribute("type");
                                if ("id".Equals(strWork))
                                {
                                    target.ngType = NGInfoType.id;
                                }
                                else if ("comment".Equals(strWork))
                                {
                                    target.ngType = NGInfoType.comment;
                                }
                                else
                                {
                                    throw new Exception("オプションファイル不正(Code272)");
                                }

                                target.text = reader.GetAttribute("text");
                                if (target.text == null || target.text.Trim().Length == 0)
                                {
                                    throw new Exception("オプションファイル不正(Code273)");

                                }

                                strWork = reader.GetAttribute("regexp");
                                try
                                {
                                    target.isRegExp = bool.Parse(strWork);
                                }
                                catch (Exception)
                                {
                                    throw new Exception("オプションファイル不正(Code274)");
                                }

                                // NGUtils.isNGSet decides whether an equal entry is already
                                // present, so duplicates in the file are added once.
                                if (!NGUtils.isNGSet(target, history.ngList))
                                {
                                    history.ngList.Add(target);
                                }
                            }

                            // グラフビューオプション
                            else if (reader.LocalName.Equals("graphViewOption"))
                            {

                                if (opInfo == null)
                                {
                                    throw new Exception("実況履歴ファイル不正(Code281)");

                                }

                                // Marks the history as having graph options and allows
                                // commentGraph, timeLineGraph, sumGraph and liveGraphOption.
                                isGraph = true;
                                history.isGraphOption = true;


                                // Each of left, top, width and height is optional. If present, it
                                // must be an int, or codes 282 to 285 are thrown.
                                strWork = reader.GetAttribute("left");
                                if (strWork != null)
                                {
                                    try
                                    {
                                        opInfo.graphViewOption.left = int.Parse(strWork);
                                    }
                                    catch
                                    {
                                        throw new Exception("実況履歴ファイル不正(Code282)");
                                    }
                                }

                                strWork = reader.GetAttribute("top");
                                if (strWork != null)
                                {
                                    try
                                    {
                                        opInfo.graphViewOption.top = int.Parse(strWork);
                                    }
                                    catch
                                    {
                                        throw new Exception("実況履歴ファイル不正(Code283)");
                                    }
                                }

                                strWork = reader.GetAttribute("width");
                                if (strWork != null)
                                {
                                    try
                                    {
                                        opInfo.graphViewOption.width = int.Parse(strWork);
                                    }
                                    catch
                                    {
                                        throw new Exception("実況履歴ファイル不正(Code284)");
                                    }
                                }

                                strWork = reader.GetAttribute("height");
                                if (strWork != null)
                                {
                                    try
                                    {
                                        opInfo.graphViewOption.height = int.Parse(strWork);
                                    }
                                    catch
                                    {
                                        throw new Exception("実況履歴ファイル不正(Code285)");
                                    }

                                }


                            }

                            else if (reader.LocalName.Equals("commentGraph"))
                            {

                                if (opInfo == null)
                                {
                                    throw new Exception("実況履歴ファイル不正(Code291)");

                                }

                                if (!isGraph)
                                {
                                    throw new Exception("実況履歴ファイル不正(Code292)");
                                }

                                strWork = reader.GetAttribute("color");
                                // The graph colour must pass DalvoDexUtils.checkColor, just as the
                                // comment colour must.
                                if (!DalvoDexUtils.checkColor(strWork))
                                {
                                    throw new Exception("実況履歴ファイル不正(Code293)");
                                }
                                else
                                {
                                    opInfo.graphViewOption.commentGraphColor = strWork;

                                }
                            }
                            else if (reader.LocalName.Equals("timeLineGraph"))
                            {

                                if (opInfo == null)
                                {
                                    throw new Exception("実況履歴ファイル不正(Code301)");

                                }

                                if (!isGraph)
                                {
                                    throw new Exception("実況履歴ファイル不正(Code302)");
                                }

                                // view is required as a boolean for both timeLineGraph and
                                // sumGraph, and so is a valid color.
                                strWork = reader.GetAttribute("view");
                                try
                                {
                                    opInfo.graphViewOption.isTimeLine = bool.Parse(strWork);
                                }
                                catch
                                {
                                    throw new Exception("実況履歴ファイル不正(Code303)");
                                }

                                strWork = reader.GetAttribute("color");
                                if (!DalvoDexUtils.checkColor(strWork))
                                {
                                    throw new Exception("実況履歴ファイル不正(Code304)");
                                }
                                else
                                {
                                    opInfo.graphViewOption.timeLineColor = strWork;

                                }

                            }


                            else if (reader.LocalName.Equals("sumGraph"))
                            {

                                if (opInfo == null)
                                {
                                    throw new Exception("実況履歴ファイル不正(Code311)");

                                }

                                if (!isGraph)
                                {
                                    throw new Exception("実況履歴ファイル不正(Code312)");
                                }

                                strWork = reader.GetAttribute("view");
                                try
                                {
                                    opInfo.graphViewOption.isSumGraph = bool.Parse(strWork);
                                }
                                catch
                                {
                                    throw new Exception("実況履歴ファイル不正(Code313)");
                                }

                                strWork = reader.GetAttribute("color");
                                if (!DalvoDexUtils.checkColor(strWork))
                                {
                                    throw new Exception("実況履歴ファイル不正(Code314)");
                                }
                                else
                                {
                                    opInfo.graphViewOption.sumGraphColor = strWork;

                                }

                            }
                            else if (reader.LocalName.Equals("liveGraphOption"))
                            {

                                if (opInfo == null)
                                {
                                    throw new Exception("実況履歴ファイル不正(Code321)");

                                }

                                if (!isGraph)
                                {
                                    throw new Exception("実況履歴ファイル不正(Code322)");
                                }

                                // mode must be realtime or all. Any other value fails with
                                // Code323.
                                strWork = reader.GetAttribute("mode");
                                if ("realtime".Equals(strWork))
                                {
                                    opInfo.graphViewOption.chartViewMode = LiveChartViewEnum.realtime;
                                }
                                else if ("all".Equals(strWork))
                                {
                                    opInfo.graphViewOption.chartViewMode = LiveChartViewEnum.allview;

                                }
                                else
                                {
                                    throw new Exception("実況履歴ファイル不正(Code323)");

                                }

                                strWork = reader.GetAttribute("range");
                                try
                                {
                                    // range must be an int from 1 to 60. The bare catch also
                                    // catches the Code324 exception thrown inside the try, so an
                                    // out-of-range value such as 90 surfaces as Code325.
                                    int rangeMin = int.Parse(strWork);

                                    if (rangeMin < 1 || rangeMin > 60)
                                    {
                                        throw new Exception("実況履歴ファイル不正(Code324)");
                                    }

                                    opInfo.graphViewOption.liveGraphViewRange = rangeMin;

                                }
                                catch
                                {
                                    throw new Exception("実況履歴ファイル不正(Code325)");
                                }

                                strWork = reader.GetAttribute("interval");


                                try
                                {
                                    // interval is optional and may be fractional, for example 0.5
                                    // or 2.5, but must lie between 1 and 60. As with range, the
                                    // Code326 exception is caught and reported as Code327.
                                    if (strWork != null)
                                    {
                                        decimal interval = decimal.Parse(strWork);

                                        if (interval < 1 || interval > 60)
                                        {
                                            throw new Exception("実況履歴ファイル不正(Code326)");
                                        }

                                        opInfo.graphViewOption.graphViewInterval = interval;
                                    }

                                }

                                catch
                                {
                                    throw new Exception("実況履歴ファイル不正(Code327)");
                                }


                            }

                            // An empty element such as <filelist/> produces no EndElement node, so
                            // its depth and section state are closed here instead.
                            if (reader.IsEmptyElement)
                            {
                                nCount--;

                                if (reader.LocalName.Equals("filelist"))
                                {
                                    filesMode = false;

                                }
                                // category要素
                                else if (reader.LocalName.Equals("category"))
                                {
                                    // An empty category is popped and attached to its parent
                                    // straight away, just as its end tag would do.
                                    category = categoryHistories[categoryHistories.Count - 1];
                                    categoryHistories.Remove(category);

                                    if (categoryHistories.Count == 0)
                                    {
                                        this.historyList.Add(category);

                                    }
                                    else
                                    {
                                        categoryHistories[categoryHistories.Count - 1].childs.Add(category);
                                    }

                                }
                                else if (reader.LocalName.Equals("NGList"))
                                {
                                    isNG = false;
                                }
                            }

                            break;
                        // End tags close sections: they attach finished objects to their parents
                        // and clear the mode flags.
                        case XmlNodeType.EndElement:



                            if (reader.LocalName.Equals("history"))
                            {

                                // The finished history goes under the innermost open category, or
                                // into historyList when no category is open.
                                if (categoryHistories.Count == 0)
                                {
                                    this.historyList.Add(history);
                                }
                                else
                                {
                                    categoryHistories[categoryHistories.Count - 1].childs.Add(history);

                                }

                                // Every loaded history ends with an OverlayOptionInfo, even one
                                // that had no optionInfo element.
                                if (history.optionInfo == null)
                                {
                                    history.optionInfo = new OverlayOptionInfo();
                                }

                                // Clearing history makes elements that appear after it, and need a
                                // history, fail their null checks.
                                history = null;
                            }
                            else if (reader.LocalName.Equals("category"))
                            {
                                // Pops the closing category and adds it to its parent's childs or
                                // to historyList. Each category is therefore attached once, after
                                // all its children.
                                category = categoryHistories[categoryHistories.Count - 1];
                                categoryHistories.Remove(category);

                                if (categoryHistories.Count == 0)
                                {
                                    this.historyList.Add(category);

                                }
                                else
                                {
                                    categoryHistories[categoryHistories.Count - 1].childs.Add(category);
                                }


                            }
                            else if (reader.LocalName.Equals("dalvodex"))
                            {
                                // The dalvodex contents are handed to the history only when the
                                // section closes. Its nested realive, livemedia and similar
                                // elements fill real_info before this point.
                                history.realiveInfo = real_info;
                                real_info = null;


                            }
                            else if (reader.LocalName.Equals("overlay"))
                            {
                                // Clearing these flags on end tags confines each child element to
                                // its own parent section.
                                overlayMode = false;

                            }
                            else if (reader.LocalName.Equals("livemedia"))
                            {
                                mediaMode = false;
                            }
                            else if (reader.LocalName.Equals("filelist"))
                            {
                                filesMode = false;
                            }
                            else if (reader.LocalName.Equals("optionInfo"))
                            {
                                // Hands the finished options to the current history and drops the
                                // local reference, so a later optionInfo starts fresh.
                                history.optionInfo = opInfo;
                                opInfo = null;


                            }
                            else if (reader.LocalName.Equals("viewOption"))
                            {
                                comentViewMode = false;
                            }
                            else if (reader.LocalName.Equals("liveMediaOption"))
                            {
                                mediaOptionMode = false;
                            }

                            else if (reader.LocalName.Equals("NGList"))
                            {
                                isNG = false;
                            }
                            else if (reader.LocalName.Equals("graphViewOption"))
                            {
                                isGraph = false;
                            }


                            // Every end tag lowers the depth, which matches the increase made on
                            // the element's start tag.
                            nCount--;

                            break;

                    }
                }
            }
            // 最後にxmlを閉じていないか、readerのnullチェックをする
            finally
            {
                if (reader != null)
                {
                    // The reader is closed whether parsing finished or threw.
                    reader.Close();
                }
            }
        }

        #region checkElement
        /// <summary>
        /// データの可用性チェック
        /// </summary>
        /// <param name="reader"></param>
        /// <param name="nCount"></param>
        /// <param name="categoryCount"></param>
        /// <returns></returns>
        private bool checkElement(XmlTextReader reader, int nCount, int categoryCount)
        {
            // Decides whether an element name is allowed at depth nCount, given categoryCount
            // enclosing categories. Depths 1 and 2 are checked directly. Deeper elements are
            // checked at their depth relative to the nearest history, so categories can nest to
            // any depth.
            bool result = false;

            switch (nCount)
            {
                case 1:
                    // Depth 1 must be the historylist root element.
                    if (reader.LocalName.Equals("historylist"))
                    {
                        result = true;
                    }
                    break;
                case 2:
                    // A top-level category is accepted here. Any other name at depth 2 falls
                    // through to the relative check below.
                    if (reader.LocalName.Equals("category"))
                    {
                        result = true;
                    }
                    break;
                default:

                    break;
            }

            if (!result)
            {
                // Worked example: for a history inside two nested categories, nCount is 4 and
                // categoryCount is 2, so the key is 2 and "history" passes. A diff under
                // dalvodex/overlay in that history gives 7 - 2 = 5.
                switch (nCount - categoryCount)
                {
                    // Key 2 is the level of a history or category within the current category, or
                    // within the root when no category is open.
                    case 2:
                        if (reader.LocalName.Equals("history") ||
                            reader.LocalName.Equals("category"))
                        {
                            result = true;
                        }

                        break;

                    // Key 3 holds the direct children of a history: dalvodex, live, optionInfo and
                    // filelist.
                    case 3:
                        if (reader.LocalName.Equals("dalvodex") ||
                            reader.LocalName.Equals("live") ||
                            reader.LocalName.Equals("optionInfo") ||
                            reader.LocalName.Equals("filelist"))
                        {
                            result = true;
                        }
                        break;
                    // Level 4 holds the children of dalvodex, optionInfo, filelist and similar
                    // sections. The handlers in loadFromFile also check their own parent flags.
                    case 4:
                        if (reader.LocalName.Equals("realive") ||
                            reader.LocalName.Equals("application") ||
                            reader.LocalName.Equals("overlay") ||
                            reader.LocalName.Equals("livemedia") ||
                            reader.LocalName.Equals("viewOption") ||
                            reader.LocalName.Equals("liveMediaOption")||
                            reader.LocalName.Equals("file")||
                            reader.LocalName.Equals("graphViewOption")||
                            reader.LocalName.Equals("NGList"))
                        {
                            result = true;
                        }
                        break;
                    case 5:
                        // Key 5 holds the leaf settings under livemedia, overlay, viewOption,
                        // liveMediaOption, graphViewOption and NGList. Any deeper element, or an
                        // unknown name, returns false, and the load then fails with Code001.
                        if (reader.LocalName.Equals("diff") ||
                            reader.LocalName.Equals("live2ch") ||
                            reader.LocalName.Equals(RealiveHistoryList.mediatype_twitter) ||
                            reader.LocalName.Equals("niconico") ||
                            reader.LocalName.Equals("font") ||
                            reader.LocalName.Equals("commentColor") ||
                            reader.LocalName.Equals("upDownViewTime") ||
                            reader.LocalName.Equals("commentShadow") ||
                            reader.LocalName.Equals("commentSpeed") ||
                            reader.LocalName.Equals("media2ch") ||
                            reader.LocalName.Equals("twitterOption") ||
                            reader.LocalName.Equals("asciiArtView")||
                            reader.LocalName.Equals("commentGraph") ||
                            reader.LocalName.Equals("timeLineGraph") ||
                            reader.LocalName.Equals("sumGraph") ||
                            reader.LocalName.Equals("liveGraphOption")||
                            reader.LocalName.Equals("NGInfo"))
                        {

                            result = true;
                        }

                        break;
                    default:

                        break;
                }
            }

            return result;
        }
        #endregion

        #region recreate
        /// <summary>
        /// 実況履歴からコメントデータファイルを構築する
        /// </summary>
        /// <param name="realiveHistory"></param>
        public void recreate(RealiveHistory realiveHistory)
        {


            // For a category, processes every child recursively. For a realive entry, copies its
            // existing log files into a folder named after its historyId and points fileList at
            // the copies. Any other data type does nothing.
            switch (realiveHistory.dataType)
            {

                case RealiveDataType.category:

                    foreach (RealiveHistory item in realiveHistory.childs)
                    {
                        this.recreate(item);

                    }

                    break;
                case RealiveDataType.realive:

                    {
                        // The folder is liveCommentPath joined with historyId using a backslash.
                        // For example, path C:\logs and id abc give C:\logs\abc.
                        string dir = optionInfo.overlayOption.liveCommentPath + "\\" + realiveHistory.historyId;
                        DirectoryInfo dirInfo = new DirectoryInfo(dir);

                        // The folder is created only when it does not exist yet, so calling this
                        // again on the same history is harmless.
                        if (!dirInfo.Exists)
                        {
                            dirInfo.Create();

                        }

                        for (int i = 0; i < realiveHistory.fileList.Count; i++)
                        {
                            string path = realiveHistory.fileList[i];

                            if (File.Exists(path))
                            {

                                string fileName = Path.GetFileName(path);

                                string newFileName = dir + "\\" + fileName;

                                // An existing file with the same name in the folder is kept rather
                                // than overwritten. A second run, whose paths already point into
                                // the folder, therefore copies nothing.
                                if (!File.Exists(newFileName))
                                {
                                    File.Copy(path, newFileName);
                                }

                                // The list entry now points at the copy, so later reads use the
                                // folder under liveCommentPath.
                                realiveHistory.fileList[i] = newFileName;
                            }
                            else
                            {
                                // Missing files are removed. The index is stepped back so the
                                // entry that moves into this slot is checked next. For [a missing,
                                // b], a is removed, i goes back to -1 and then to 0, and b is
                                // processed.
                                realiveHistory.fileList.RemoveAt(i);
                                i--;

                            }

                        }

                        // Marks the history as loaded once its file list holds only copied files.
                        realiveHistory.isLoad = true;

                    }

                    break;
                default:

                    return;

            }

        }
        #endregion

        #region historyCount
        /// <summary>
        /// 全体の実況件数を返す
        /// </summary>
        /// <returns></returns>
        public int historyCount()
        {
            // Counts realive entries: each top-level history adds 1, and each top-level category
            // adds the result of its own historyCount. Entries of any other data type add nothing.
            int result = 0;

            foreach (RealiveHistory item in this.historyList)
            {

                if (item.dataType == RealiveDataType.realive)
                {
                    result += 1;
                }
                else if (item.dataType == RealiveDataType.category)
                {
                    result += item.historyCount();
                }
            }

            return result;

        }
        #endregion

        #endregion
    }
}
