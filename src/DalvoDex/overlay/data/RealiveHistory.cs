/*
 * Loads, copies, counts and deletes the overlay's live-comment history, kept as a tree of
 * RealiveHistory nodes. A node whose dataType is category holds child nodes in childs, and a node
 * whose dataType is realive is one recorded session with its data files, RealiveInfo, overlay
 * options and NG list. The category methods (isRealiveCheck, historyCount, remove, clone) recurse
 * through childs, and on record nodes remove and clone act on the record's own fields.
 * loadFromFile fills a record from its XML history file in one forward pass with XmlTextReader. It
 * tracks element depth, lets checkElement accept each element name only at its allowed depth, and
 * uses flags to require that child elements sit inside an open section. Elements that read
 * realiveInfo, optionInfo or the 2ch board type need the elements that set those values to come
 * earlier in the file.
 */
using System;
using System.Globalization;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Xml;

using Quarivex.lib.lib2ch;

using DalvoDex.player.data;
using DalvoDex.player.utils;
using DalvoDex.overlay.NicoLiveAPI;
using DalvoDex.overlay.utils;
namespace DalvoDex.overlay.data
{
    /// <summary>
    /// 実況履歴データ
    /// </summary>
    [Serializable]
    public class RealiveHistory
    {

        // ファイルタイプ　json ファイルタイプ
        public const string FILE_TYPE_JSON = "json";
        // ファイルタイプ　xmlファイル タイプ
        public const string FILE_TYPE_XML = "xml";
        // ファイルタイプ　dat ファイルタイプ
        public const string FILE_TYPE_DAT = "dat";

        // 実況履歴管理用ファイルバージョン
        private const string currentFileVersion = "4.0";

        // 実況履歴ID
        public string historyId { get; set; }
        // 実況開始日時
        public DateTime startDate { get; set; }
        // 実況終了日時
        public DateTime endDate { get; set; }

        /// <summary>
        /// Version marks kept as decimals, so a file version written as "4" or "4.0" compares equal
        /// to file_version_4; loadFromFile compares fileVersion with file_version_4 to decide
        /// whether the 2ch boardtype attribute is read.
        /// </summary>
        public decimal file_version_3 = 3;
        public decimal file_version_4 = 4;

        /// <summary>
        /// Highest history file version loadFromFile accepts: a version attribute of "4.0" passes,
        /// while "4.5" is rejected as unsupported.
        /// </summary>
        public decimal file_version = 4;

        // 実況表示中
        public bool isRealive { get; set; }
        // 実況再生中
        public bool isPlaying { get; set; }
        /// <summary>
        /// Paths of the session's comment data files, ordered by each file element's index
        /// attribute; loadFromFile adds only paths that exist on disk, and removeFile deletes each
        /// entry. The category constructor never creates this list.
        /// </summary>
        public List<string> fileList { get; private set; }

        /// <summary>
        /// Set by the "dalvodex" element during loading, and each repeat of that element replaces
        /// it; clone dereferences it for record nodes, so a record must have one before it is
        /// cloned.
        /// </summary>
        public RealiveInfo realiveInfo { get; internal set; }

        /// <summary>
        /// Stays null until an "optionInfo" element creates it; if the history element closes
        /// without one, loadFromFile assigns a fresh default OverlayOptionInfo.
        /// </summary>
        public OverlayOptionInfo optionInfo { get; internal set; }
        // ファイルタイプ
        public string fileType { get; set; }                // 保存先カテゴリーのデータタイプ RealiveDataType
        /// <summary>
        /// Chooses the branch taken by remove, clone, historyCount and isRealiveCheck: category
        /// nodes recurse into childs, and realive nodes act on their own files and settings.
        /// </summary>
        public RealiveDataType dataType { get; set; }
        /// <summary>
        /// Created only by the category constructor and by the category branch of clone; the record
        /// constructor leaves it null, which isCategoryNameCheck guards against.
        /// </summary>
        public List<RealiveHistory> childs { get; private set; }
        /// <summary>
        /// Parent node: null for a root category, and set to the owning node by addCategory.
        /// </summary>
        public RealiveHistory category { get; set; }
        public string categoryName { get; set; }
        public RealiveHistoryType historyType { get; set; }
        /// <summary>
        /// The record's NG entries; loadFromFile swaps in a new list at each NGList element, so the
        /// last NGList in the file wins.
        /// </summary>
        public List<NGInfo> ngList { get; set; }
        // 実況履歴管理用ファイル名
        public string historyFileName { get; set; }
        /// <summary>
        /// Becomes true once a graphViewOption element has been read, showing that the file carried
        /// graph settings; clone copies it.
        /// </summary>
        public bool isGraphOption { get; set; }
        // 読み込み完了
        public bool isLoad { get; set; }
        // 読み込みエラー
        public bool isLoadError { get; set; }

        /// <summary>
        /// Version read from the history element's version attribute; it is used while later
        /// elements are parsed, and clone leaves it at its default.
        /// </summary>
        public decimal fileVersion { get; set; }

        /// <summary>
        /// カテゴリ用コンストラクタ
        /// </summary>
        /// <param name="categoryName"></param>
        public RealiveHistory(string categoryName )
        {
            // Only the tree fields are set here; fileList, ngList and the other per-record fields
            // keep their defaults (null for references), so a category node is used through the
            // category branches of the methods below.
            this.dataType = RealiveDataType.category;

            this.category = null;

            // Each category starts with an empty child list, so historyCount on a new category
            // returns 0 and isRealiveCheck returns false.
            this.childs = new List<RealiveHistory>();
            this.categoryName = categoryName;

            this.historyType = RealiveHistoryType.overlay;
        }
        /// <summary>
        /// データ1件構築用
        /// </summary>
        internal RealiveHistory()
        {
            // Gives every per-record field a start value and creates empty fileList and ngList,
            // but leaves childs null, so a record node built here has no children; clone also
            // builds every copy with this constructor.
            this.realiveInfo = null;
            this.historyId = null;
            this.optionInfo = null;
            this.fileList = new List<string>();
            this.isRealive = false;
            this.fileType = null;
            this.category = null;
            this.dataType = RealiveDataType.realive;
            this.historyType = RealiveHistoryType.overlay;
            this.ngList = new List<NGInfo>();
            this.isGraphOption = false;
            this.isLoad = false;
            this.isLoadError = false;
        }
        /// <summary>
        /// カテゴリ同一チェック
        /// </summary>
        /// <param name="categoryName"></param>
        /// <returns></returns>
        public bool isCategoryNameCheck(string categoryName)
        {
            // Record nodes have no child list, so asking them for a category name answers false
            // instead of throwing.
            if (this.childs == null)
            {
                return false;
            }

            // Only direct children are searched, not grandchildren, and names compare with exact
            // ordinal, case-sensitive Equals. The dataType test runs first, so Equals is never
            // called on a record child's categoryName, which the record constructor leaves null.
            foreach (RealiveHistory categoryInfo in this.childs)
            {
                if (categoryInfo.dataType == RealiveDataType.category && categoryInfo.categoryName.Equals(categoryName))
                {
                    return true;
                }
            }
            return false;
        }
        /// <summary>
        /// カテゴリ同一チェック
        /// </summary>
        /// <param name="categoryName"></param>
        /// <param name="nonTargetInfo"></param>
        /// <returns></returns>
        public bool isCategoryNameCheck(string categoryName, RealiveHistory nonTargetInfo)
        {
            // Same null guard as the one-argument overload: a record node has no categories
            // beneath it.
            if (this.childs == null)
            {
                return false;
            }

            foreach (RealiveHistory categoryInfo in this.childs)
            {
                // nonTargetInfo is compared by reference, so a caller can leave one child node,
                // such as the category whose name is being tested, out of the duplicate search.
                if (categoryInfo == nonTargetInfo)
                {
                    continue;
                }
                if (categoryInfo.dataType == RealiveDataType.category && categoryInfo.categoryName.Equals(categoryName))
                {
                    return true;
                }
            }
            return false;
        }
        /// <summary>
        /// カテゴリ配下に実況再生中データが存在するか確認
        /// </summary>
        /// <returns></returns>
        public bool isRealiveCheck()
        {
            // Searches depth-first for any record with isRealive set anywhere below this node;
            // childs must not be null, so this is meant to be called on category nodes.
            bool bRealive = false;
            foreach( RealiveHistory historyInfo in this.childs )
            {
                switch( historyInfo.dataType )
                {
                    case RealiveDataType.category:
                        // Nested categories are searched recursively, so a displayed record three
                        // levels down still makes the top category answer true.
                        if( historyInfo.isRealiveCheck())
                        {
                            bRealive = true;
                        }
                        break;
                    case RealiveDataType.realive:
                        // Plain assignment is enough here, because the loop exits as soon as
                        // bRealive turns true, so it is always false when this line runs.
                        bRealive = historyInfo.isRealive;
                        break;
                }
                // Stops at the first hit. Example: for children [category B holding one record
                // with isRealive false, record with isRealive true], B answers false, the second
                // child sets true, and the loop ends there.
                if( bRealive )
                {
                    break;
                }
            }
            return bRealive;
        }

        /// <summary>
        /// カテゴリ追加
        /// </summary>
        /// <param name="categoryName"></param>
        /// <returns></returns>
        public RealiveHistory addCategory(string categoryName)
        {
            // The new node is a category (category constructor) with an empty child list; no
            // duplicate-name check happens here, and isCategoryNameCheck is the separate test for
            // that.
            RealiveHistory child = new RealiveHistory(categoryName);
            // Links the child back to this node so the tree can be walked upward through category.
            child.category = this;
            // Appended at the end, so children keep the order in which they were added.
            this.childs.Add(child);

            // Returned so the caller can add records or further categories under it right away.
            return child;
        }

        /// <summary>
        /// データ削除
        /// </summary>
        public void remove()
        {
            // Deletes files on disk only; nodes are not taken out of any childs list, so the
            // in-memory tree is left as it was.
            switch (this.dataType)
            {
                case RealiveDataType.category:
                    // カテゴリ
                    foreach (RealiveHistory childInfo in this.childs)
                    {
                        // Recursion reaches every record under this category, however deep, and
                        // deletes each one's files.
                        childInfo.remove();
                    }
                    break;
                case RealiveDataType.realive:
                    // Any dataType other than category or realive falls through the switch and
                    // nothing is deleted.
                    this.removeFile();
                    break;
            }
        }
        /// <summary>
        /// 保存ファイル削除
        /// </summary>
        public void removeFile()
        {
            // Folder that held the session's files; it is worked out from the first stored path
            // that has a backslash and is removed after the files.
            string folder = null;

            // 実況データ削除
            for (int nCount = 0; nCount < this.fileList.Count; nCount++)
            {
                string fileName = this.fileList[nCount];
                // Once a folder is found, later paths are not examined for it. Example:
                // "C:\\logs\\123\\0.dat" yields "C:\\logs\\123"; a path with no backslash leaves
                // folder null, and the check is tried again on the next file.
                if (folder == null)
                {
                    int separatorIdx = fileName.LastIndexOf("\\");
                    if (separatorIdx != -1)
                    {
                        folder = fileName.Substring(0, separatorIdx);
                    }
                }
                // Files that are already gone are skipped, and delete failures are swallowed, so
                // one locked file does not stop the remaining deletions.
                if (File.Exists(fileName))
                {
                    try
                    {
                        File.Delete(fileName);
                    }
                    catch
                    {
                    }
                }
            }
            // The history management file is removed the same way, but only when a name was set;
            // clones have none, because clone does not copy historyFileName.
            if (this.historyFileName != null && File.Exists(this.historyFileName))
            {
                try
                {
                    File.Delete(this.historyFileName);
                }
                catch
                {
                }
            }
            if (folder == null)
            {
                // Fallback used when no stored path gives a folder: the session folder that
                // RealiveHistoryList.recreate makes under the options' live comment path.
                folder = DalvoDexControl.getInstance().optionInfo.overlayOption.liveCommentPath + "\\" + this.historyId;
            }
            // Directory.Delete without the recursive flag removes only an empty folder; if
            // anything is left inside, the exception is swallowed and the folder stays.
            if (Directory.Exists(folder))
            {
                try
                {
                    Directory.Delete(folder);
                }
                catch
                {
                }
            }
        }

        /// <summary>
        /// クローン
        /// </summary>
        /// <returns></returns>
        public RealiveHistory clone()
        {
            // The copy starts from the record constructor's defaults. isRealive, isPlaying,
            // historyFileName, isLoad, isLoadError and fileVersion are not copied, so a clone
            // starts as not displayed, not loaded and with no history file name.
            RealiveHistory clone = new RealiveHistory();

            clone.dataType = this.dataType;

            switch (clone.dataType)
            {
                case RealiveDataType.category:
                    // The parent reference is copied, not cloned, so the copy points at the same
                    // parent node as the source.
                    clone.category = this.category;
                    clone.categoryName = this.categoryName;
                    clone.childs = new List<RealiveHistory>();
                    // Each child is cloned recursively, so the copy shares no child nodes with the
                    // source.
                    foreach (RealiveHistory child in this.childs)
                    {
                        RealiveHistory childClone = child.clone();
                        clone.childs.Add(childClone);
                    }
                    break;
                case RealiveDataType.realive:
                    clone.historyId = this.historyId;
                    clone.category = this.category;
                    clone.endDate = this.endDate;
                    clone.startDate = this.startDate;
                    clone.fileType = this.fileType;
                    // A new list holding the same path strings, so adding or removing paths on the
                    // clone does not change the source's list.
                    clone.fileList = new List<string>();
                    foreach (String file in this.fileList)
                    {
                        clone.fileList.Add(file);
                    }

                    // optionInfo may be null on a record that was never loaded or had no options,
                    // and then the clone keeps null too.
                    if (this.optionInfo != null)
                    {
                        clone.optionInfo = this.optionInfo.Clone();
                    }

                    // realiveInfo is dereferenced without a null check, so a record must have one
                    // before cloning; the Id is then copied over explicitly from the source.
                    clone.realiveInfo = this.realiveInfo.clone();
                    clone.realiveInfo.Id = this.realiveInfo.Id;

                    // Each NG entry is cloned into the empty list the constructor created, so the
                    // two NG lists can be edited separately.
                    foreach( NGInfo ngInfo in this.ngList )
                    {
                        NGInfo ngClone = ngInfo.clone();
                        clone.ngList.Add(ngClone);
                    }
                    // Copied from this instance; the other flags keep the constructor's false.
                    clone.isGraphOption = isGraphOption;
                    break;
            }

            return clone;
        }

        /// <summary>
        /// 実況履歴件数
        /// </summary>
        /// <returns></returns>
        public int historyCount()
        {
            // Counts record nodes in the whole subtree and skips category nodes themselves.
            // Example: children [record, category holding two records, empty category] give 1 + 2
            // + 0 = 3. childs must not be null.
            int nCount = 0;
            foreach (RealiveHistory childInfo in this.childs)
            {
                if (childInfo.dataType == RealiveDataType.realive)
                {
                    nCount++;
                }
                else if (childInfo.dataType == RealiveDataType.category)
                {
                    nCount += childInfo.historyCount();
                }
            }
            return nCount;
        }

        /// <summary>
        /// Fills this record from the XML file named by historyFileName. Any invalid element or
        /// attribute throws an Exception whose message names the element or a code, sets
        /// isLoadError and leaves the fields read so far in place. Returns quietly with isLoad
        /// still false when there is no name or no file.
        /// </summary>
        public void loadFromFile()
        {
            XmlTextReader reader = null;

            string tmpValue;
            // Each b-flag is true while its section element is open (livemedia, overlay, filelist,
            // viewOption, liveMediaOption, NGList, graphViewOption); it is set at the start tag
            // and cleared at the end tag, and child elements check it to make sure they sit inside
            // their section.
            bool bMedia = false;
            bool bDiff = false;
            bool bFilelist = false;
            bool bViewOption = false;
            bool bLiveMediaOption = false;
            bool bNG = false;
            bool bGraph = false;

            // Counter of file entries skipped inside the current filelist; media2ch, twitterOption
            // and liveGraphOption also reuse it as a scratch integer.
            int tmpCount = 0;
            // Board type taken from livemedia and reused later by live2ch and media2ch; it stays
            // net when the file has no 2ch boardtype, which covers files below version 4.
            Board2chType boardType = Board2chType.net;

            // Clears the shared error state before this load begins.
            ErrorInfo.Instance.ClearError();
            try
            {
                // Current element depth: it goes up at each start tag and down at each end tag or
                // empty element, so the history root is 1 and its sections are 2.
                int nCount = 0;
                if (this.historyFileName == null)
                {
                    // A missing name or file is not treated as an error: nothing is read and
                    // isLoad stays false.
                    return;
                }
                if (!File.Exists(this.historyFileName))
                {
                    return;
                }
                reader = new XmlTextReader(this.historyFileName);
                // With no resolver, references to outside resources such as external DTDs or
                // entities are not fetched.
                reader.XmlResolver = null;
                // This first Read takes the document's first node, normally the XML declaration,
                // so that the loop starts at the content.
                reader.Read();

                // Single forward pass: only start and end tags are handled, and text, whitespace
                // and comments are skipped.
                while (reader.Read())
                {
                    if (reader.NodeType == XmlNodeType.Element)
                    {
                        nCount++;
                        // checkElement accepts an element name only at its allowed depth, so any
                        // element out of place, or nested deeper than 4, ends the load.
                        if (!checkElement(reader, nCount))
                        {
                            throw new Exception("実況履歴ファイル不正(Code001)");
                        }
                        if (reader.LocalName.Equals("history"))
                        {
                            // The version attribute is required; values above file_version stop
                            // the load, so "3" and "4" pass and "5" fails.
                            tmpValue = reader.GetAttribute("version");
                            if (tmpValue != null && tmpValue.Length > 0)
                            {
                                // Read with the invariant culture's decimal point. A bad value
                                // throws here and ends the load.
                                fileVersion = decimal.Parse(tmpValue, CultureInfo.InvariantCulture);
                                if (fileVersion > file_version)
                                {
                                    throw new Exception("未サポート実況履歴ファイル");
                                }
                            }
                            else
                            {
                                throw new Exception("バージョン不正ファイル");
                            }
                            tmpValue = reader.GetAttribute("id");
                            // The id must be present and not blank; it becomes this record's
                            // historyId.
                            if (tmpValue == null || tmpValue.Trim().Length == 0)
                            {
                                throw new Exception("id不正");
                            }
                            else
                            {
                                this.historyId = tmpValue;
                            }
                            tmpValue = reader.GetAttribute("name");
                        }
                        else if (reader.LocalName.Equals("live"))
                        {
                            tmpValue = reader.GetAttribute(
                                "start");
                            try
                            {
                                // DateTime.Parse uses the current culture, and a missing attribute
                                // gives null, which makes Parse throw; both cases become the
                                // element-specific message.
                                this.startDate = DateTime.Parse(tmpValue);
                            }
                            catch (Exception)
                            {
                                throw new Exception("live:startの値不正");
                            }

                            tmpValue = reader.GetAttribute("end");
                            try
                            {
                                this.endDate = DateTime.Parse(tmpValue);
                            }
                            catch (Exception)
                            {
                                throw new Exception("live:endの値不正");
                            }
                        }
                        else if (reader.LocalName.Equals("filelist"))
                        {
                            // Opens the file list section and resets the skip counter that the
                            // file elements below rely on.
                            bFilelist = true;
                            tmpCount = 0;
                            tmpValue = reader.GetAttribute("filetype");
                            // The accepted file types depend on the source service. The
                            // "dalvodex" and "livemedia" elements must therefore come before
                            // "filelist" in the file.
                            if (this.realiveInfo.liveMedia.media == LiveMediaEnum.live2ch)
                            {
                                // 2ch sessions accept only "dat", and a missing or blank filetype
                                // defaults to it.
                                if (tmpValue == null || tmpValue.Trim().Length == 0)
                                {
                                    tmpValue = FILE_TYPE_DAT;
                                }
                                else if( ! FILE_TYPE_DAT.Equals( tmpValue ))
                                {
                                    throw new Exception("実況履歴ファイル不正(Code022)");
                                }
                                this.fileType = tmpValue;
                            }
                            else if (this.realiveInfo.liveMedia.media == LiveMediaEnum.twitter)
                            {
                                // Twitter sessions accept "xml" or "json" and default to "xml".
                                if (tmpValue == null || tmpValue.Trim().Length == 0)
                                {
                                    tmpValue = FILE_TYPE_XML;
                                }
                                else if (!FILE_TYPE_XML.Equals(tmpValue) && !FILE_TYPE_JSON.Equals(tmpValue))
                                {
                                    throw new Exception("実況履歴ファイル不正(Code031)");
                                }
                                this.fileType = tmpValue;
                            }
                            else if (this.realiveInfo.liveMedia.media == LiveMediaEnum.liveNico)
                            {
                                // Niconico sessions accept only "xml" and default to it; for any
                                // other media value fileType is left unchanged.
                                if (tmpValue == null || tmpValue.Trim().Length == 0)
                                {
                                    tmpValue = FILE_TYPE_XML;
                                }
                                else if (!FILE_TYPE_XML.Equals(tmpValue))
                                {
                                    throw new Exception("実況履歴ファイル不正(Code041)");
                                }
                                this.fileType = tmpValue;
                            }
                        }
                        else if( reader.LocalName.Equals("file"))
                        {
                            // A file element outside an open filelist is rejected, even though
                            // checkElement accepts the name at depth 3.
                            if( ! bFilelist )
                            {
                                throw new Exception("実況履歴ファイル不正(Code052)");
                            }
                            tmpValue = reader.GetAttribute("index");
                            // Both index and name are required; index must parse as an integer,
                            // and name is the full path to the data file.
                            if (tmpValue == null || tmpValue.Trim().Length == 0)
                            {
                                throw new Exception("file:index不正");
                            }
                            string filePath = reader.GetAttribute("name");
                            if (filePath == null || filePath.Trim().Length == 0)
                            {
                                throw new Exception("file:name不正");
                            }

                            try
                            {
                                int index = int.Parse(tmpValue);
                                // A path already in the list is skipped and counted, so a
                                // duplicate entry does not put the same file in twice.
                                if (fileList.Contains(filePath))
                                {
                                    tmpCount++;
                                }
                                else if( File.Exists( filePath ))
                                {
                                    // Entries may come in any order, and index places them.
                                    // Example: index 1 "b" arrives first, and 0 - 0 > 1 is false,
                                    // so it is appended as [b]; then index 0 "a" gives 1 - 0 > 0,
                                    // so it is inserted at 0, giving [a, b]. Skipped entries
                                    // (tmpCount) are subtracted so their gaps do not push later
                                    // files past the end.
                                    if (this.fileList.Count - tmpCount > index)
                                    {
                                        this.fileList.Insert(index, filePath);
                                    }
                                    else
                                    {
                                        this.fileList.Add(filePath);
                                    }
                                    index -= tmpCount;
                                }
                                else
                                {
                                    // Files that no longer exist are dropped without error; only
                                    // the skip counter changes. Example: entries 0 "a", 1 missing,
                                    // 2 "c" give [a, c].
                                    tmpCount++;
                                }
                            }
                            catch (Exception)
                            {
                                // Every failure in this block, including a negative index reaching
                                // Insert, is reported as an index error.
                                throw new Exception("file:index不正");
                            }
                        }
                        else if( reader.LocalName.Equals("dalvodex"))
                        {
                            // A new RealiveInfo replaces any earlier one. Elements that fill it
                            // must therefore come after "dalvodex".
                            this.realiveInfo = new RealiveInfo();
                            // The id attribute is required and becomes the RealiveInfo Id; name is
                            // stored as given, possibly null.
                            tmpValue = reader.GetAttribute("id");
                            if (tmpValue == null || tmpValue.Trim().Length == 0)
                            {
                                throw new Exception("実況履歴ファイル不正(Code062)");
                            }
                            this.realiveInfo.Id = tmpValue;
                            tmpValue = reader.GetAttribute("name");
                            this.realiveInfo.RealiveName = tmpValue;

                            // The type attribute is optional and defaults to normal; any value
                            // other than "normal" or "tcnote" is rejected.
                            tmpValue = reader.GetAttribute("type");
                            if (tmpValue != null)
                            {
                                if ("normal".Equals(tmpValue))
                                {
                                    realiveInfo.realiveType = RealiveType.normal;
                                }
                                else if ("tcnote".Equals(tmpValue))
                                {
                                    this.realiveInfo.realiveType = RealiveType.tcnote;
                                }
                                else
                                {
                                    throw new Exception("実況履歴ファイル不正(Code063)");
                                }
                            }
                            else
                            {
                                realiveInfo.realiveType = RealiveType.normal;
                            }

                            // A tcnote session needs the tcnoteid attribute to be present; an
                            // empty value is accepted.
                            if (this.realiveInfo.realiveType == RealiveType.tcnote)
                            {
                                tmpValue = reader.GetAttribute("tcnoteid");
                                if (tmpValue == null)
                                {
                                    throw new Exception("実況履歴ファイル不正(Code064)");
                                }
                                this.realiveInfo.tcNoteId = tmpValue;
                            }

                        }
                        else if( reader.LocalName.Equals("realive"))
                        {
                            // The realive element writes into realiveInfo, so a "dalvodex" element
                            // must come before it.
                            if( this.realiveInfo == null )
                            {
                                throw new Exception("実況履歴ファイル不正(Code071)");
                            }
                            tmpValue = reader.GetAttribute("setdate");


                            // setdate is optional; when present it must parse with bool.Parse,
                            // which accepts "true" or "false" in any letter case.
                            if( tmpValue != null )
                            {
                                try
                                {
                                    this.realiveInfo.appInfo.liveDateFlag = bool.Parse(tmpValue);
                                }
                                catch (Exception)
                                {
                                    throw new Exception("実況履歴ファイル不正(Code072)");
                                }
                            }
                            // date is required: a missing value gives null, which DateTime.Parse
                            // rejects as Code073.
                            tmpValue = reader.GetAttribute("date");
                            try
                            {
                                this.realiveInfo.appInfo.liveDate = DateTime.Parse(tmpValue);
                            }
                            catch (Exception)
                            {
                                throw new Exception("実況履歴ファイル不正(Code073)");
                            }

                            // isEndDate is optional and defaults to false.
                            tmpValue = reader.GetAttribute("isEndDate");

                            if (tmpValue != null)
                            {
                                try
                                {
                                    this.realiveInfo.appInfo.isEndDate = bool.Parse(tmpValue);
                                }
                                catch (Exception)
                                {
                                    throw new Exception("実況履歴ファイル不正(Code074)");
                                }
                            }
                            else
                            {
                                this.realiveInfo.appInfo.isEndDate = false;
                            }

                            // endDate is read and required only when isEndDate is true; otherwise
                            // appInfo.endDate keeps its previous value.
                            if (this.realiveInfo.appInfo.isEndDate)
                            {
                                tmpValue = reader.GetAttribute("endDate");
                                try
                                {
                                    this.realiveInfo.appInfo.endDate = DateTime.Parse(tmpValue);
                                }
                                catch (Exception)
                                {
                                    throw new Exception("実況履歴ファイル不正(Code075)");
                                }
                            }
                        }
                        else if( reader.LocalName.Equals("application"))
                        {
                            if (this.realiveInfo == null)
                            {
                                throw new Exception("実況履歴ファイル不正(Code081)");
                            }
                            // Application path and arguments are stored as given; missing
                            // attributes store null.
                            tmpValue = reader.GetAttribute("filename");
                            this.realiveInfo.appInfo.AppPath = tmpValue;
                            tmpValue = reader.GetAttribute("args");
                            this.realiveInfo.appInfo.Args = tmpValue;
                        }
                        else if (reader.LocalName.Equals("overlay"))
                        {
                            // Known position modes are mapped to PositionMode values; a missing or
                            // unknown value leaves positionMode as it was.
                            tmpValue = reader.GetAttribute("positionmode");
                            if ("each".Equals(tmpValue))
                            {
                                realiveInfo.appInfo.positionMode = PositionMode.targetLeftTopRightBottom;
                            }
                            else if ("bothleft".Equals(tmpValue))
                            {
                                realiveInfo.appInfo.positionMode = PositionMode.targetBothLeftTop;
                            }
                            else if ("bothright".Equals(tmpValue))
                            {
                                realiveInfo.appInfo.positionMode = PositionMode.targetBothRightBottom;
                            }
                            else if ("topfixed".Equals(tmpValue))
                            {
                                realiveInfo.appInfo.positionMode = PositionMode.targetTopFixed;
                            }
                            else if ("bottomfixed".Equals(tmpValue))
                            {
                                realiveInfo.appInfo.positionMode = PositionMode.targetBottomFixed;
                            }
                            // Opens the overlay section so that a nested diff element is allowed.
                            bDiff = true;
                        }
                        else if (reader.LocalName.Equals("diff"))
                        {
                            if (this.realiveInfo == null)
                            {
                                throw new Exception("実況履歴ファイル不正(Code091)");
                            }
                            // diff is accepted only inside an open overlay element.
                            if (!bDiff)
                            {
                                throw new Exception("実況履歴ファイル不正(Code092)");
                            }
                            // All four offsets are required integers, and each missing or
                            // non-numeric one throws its own message.
                            tmpValue = reader.GetAttribute("left");
                            try
                            {
                                realiveInfo.appInfo.diffLeft = int.Parse(tmpValue);
                            }
                            catch (Exception)
                            {
                                throw new Exception("diff:leftの値不正");
                            }
                            tmpValue = reader.GetAttribute("top");
                            try
                            {
                                this.realiveInfo.appInfo.diffTop = int.Parse(tmpValue);
                            }
                            catch (Exception)
                            {
                                throw new Exception("diff:topの値不正");
                            }
                            tmpValue = reader.GetAttribute("right");
                            try
                            {
                                this.realiveInfo.appInfo.diffRight = int.Parse(tmpValue);
                            }
                            catch (Exception)
                            {
                                throw new Exception("diff:rightの値不正");
                            }
                            tmpValue = reader.GetAttribute("bottom");
                            try
                            {
                                this.realiveInfo.appInfo.diffBottom = int.Parse(tmpValue);
                            }
                            catch (Exception)
                            {
                                throw new Exception("diff:bottomの値不正");
                            }
                        }
                        else if (reader.LocalName.Equals("livemedia"))
                        {
                            if (this.realiveInfo == null)
                            {
                                throw new Exception("実況履歴ファイル不正(Code101)");
                            }
                            // The media type decides how filelist filetype is checked later and
                            // which media child elements make sense: "2ch", "twitter" and "nicojk"
                            // are accepted.
                            tmpValue = reader.GetAttribute("type");
                            if ("2ch".Equals(tmpValue))
                            {
                                this.realiveInfo.liveMedia.media = LiveMediaEnum.live2ch;
                                // boardtype is read only from version 4 files. Example: a file
                                // with version "3" gets net whatever the attribute says, while a
                                // version "4" file must give net, open or sc.
                                if (this.fileVersion >= this.file_version_4)
                                {
                                    tmpValue = reader.GetAttribute("boardtype");
                                    if ("net".Equals(tmpValue))
                                    {
                                        boardType = Board2chType.net;
                                    }
                                    else if ("open".Equals(tmpValue))
                                    {
                                        boardType = Board2chType.open;
                                    }
                                    else if ("sc".Equals(tmpValue))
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
                                // Kept in the local variable as well, so later live2ch and
                                // media2ch elements use the same board type.
                                this.realiveInfo.liveMedia.boardType = boardType;
                            }
                            else if ("twitter".Equals(tmpValue))
                            {
                                this.realiveInfo.liveMedia.media = LiveMediaEnum.twitter;
                            }
                            else if ("nicojk".Equals(tmpValue))
                            {
                                this.realiveInfo.liveMedia.media = LiveMediaEnum.liveNico;
                            }
                            else
                            {
                                throw new Exception("livemedia:typeの値不正");
                            }
                            // Opens the livemedia section for the nested live2ch, twitter and
                            // niconico elements.
                            bMedia = true;
                        }
                        else if (reader.LocalName.Equals("live2ch"))
                        {
                            if (this.realiveInfo == null)
                            {
                                throw new Exception("実況履歴ファイル不正(Code111)");
                            }
                            // live2ch must sit inside an open livemedia element.
                            if (!bMedia)
                            {
                                throw new Exception("実況履歴ファイル不正(Code112)");
                            }
                            tmpValue = reader.GetAttribute("regexp");
                            try
                            {
                                // regexp is a required boolean; threadname, boardname and boardurl
                                // are stored as given.
                                this.realiveInfo.liveMedia.useRegExp = bool.Parse(tmpValue);
                            }
                            catch (Exception)
                            {
                                throw new Exception("live2ch:regexpの値不正");
                            }
                            tmpValue = reader.GetAttribute("threadname");
                            this.realiveInfo.liveMedia.thread = tmpValue;
                            string boardName = reader.GetAttribute("boardname");
                            string boardUrl = reader.GetAttribute("boardurl");
                            // The board info takes the board type set by the enclosing livemedia
                            // element.
                            realiveInfo.liveMedia.boardInfo = new Quarivex.lib.lib2ch.Board2chInfo(boardName, boardUrl, boardType);
                        }
                        else if (reader.LocalName.Equals("twitter"))
                        {
                            if (this.realiveInfo == null)
                            {
                                throw new Exception("実況履歴ファイル不正(Code121)");
                            }
                            if (!bMedia)
                            {
                                throw new Exception("実況履歴ファイル不正(Code122)");
                            }
                            // The hashtag is stored as given, possibly null.
                            tmpValue = reader.GetAttribute("hash");
                            this.realiveInfo.liveMedia.HashTag = tmpValue;
                        }
                        else if (reader.LocalName.Equals("niconico"))
                        {
                            if (this.realiveInfo == null)
                            {
                                throw new Exception("実況ファイル不正(Code131)");
                            }
                            if (!bMedia)
                            {
                                throw new Exception("実況ファイル不正(Code132)");
                            }
                            tmpValue = reader.GetAttribute("type");
                            NicoChannelListInfo channel = null;
                            // The type attribute picks the channel list class: "tv", "radio" or
                            // "bs"; anything else is rejected before any other attribute is read.
                            if ("tv".Equals(tmpValue))
                            {
                                channel = new NicoChannelListInfo();
                            }
                            else if ("radio".Equals(tmpValue))
                            {
                                channel = new NicoRadioChannelListInfo();
                            }
                            else if ("bs".Equals(tmpValue))
                            {
                                channel = new NicoBsChannelListInfo();
                            }
                            else
                            {
                                throw new Exception("実況ファイル不正(Code133)");
                            }

                            tmpValue = reader.GetAttribute("id");
                            try
                            {
                                // id and no must be integers; name and videoId are stored as
                                // given.
                                channel.channelId = int.Parse(tmpValue);
                            }
                            catch (Exception)
                            {
                                throw new Exception("実況ファイル不正(Code134)");
                            }
                            tmpValue = reader.GetAttribute("no");
                            try
                            {
                                channel.no = int.Parse(tmpValue);
                            }
                            catch (Exception)
                            {
                                throw new Exception("実況ファイル不正(Code135)");
                            }
                            tmpValue = reader.GetAttribute("name");
                            channel.channelName = tmpValue;

                            tmpValue = reader.GetAttribute("videoId");
                            channel.videoId = tmpValue;

                            // radikoId is read only when the created channel reports the radio
                            // type, and that object is a NicoRadioChannelListInfo, as the cast
                            // requires.
                            if (channel.channelType == NicoChannelType.radio)
                            {
                                tmpValue = reader.GetAttribute("radikoId");
                                ((NicoRadioChannelListInfo)channel).radikoId = tmpValue;
                            }
                            // The channel object built above replaces any earlier one on the live
                            // media info.
                            realiveInfo.liveMedia.channelListInfo = channel;
                        }
                        else if( reader.LocalName.Equals("optionInfo"))
                        {
                            // A new options object with its own defaults replaces any earlier one;
                            // the option elements below change fields on it.
                            this.optionInfo = new OverlayOptionInfo();
                        }
                        else if (reader.LocalName.Equals("viewOption"))
                        {
                            if (this.optionInfo == null)
                            {
                                throw new Exception("実況履歴ファイル不正(Code151)");
                            }
                            // Opens the view option section that font, commentSpeed,
                            // upDownViewTime, commentColor and commentShadow require.
                            bViewOption = true;
                        }
                        else if (reader.LocalName.Equals("font"))
                        {
                            if (this.optionInfo == null)
                            {
                                throw new Exception("実況履歴ファイル不正(Code161)");
                            }
                            if (!bViewOption)
                            {
                                throw new Exception("実況履歴ファイル不正(Code162)");
                            }
                            tmpValue = reader.GetAttribute("type");
                            // The font type picks which slot is set: small, normal or large; any
                            // other value is ignored without error.
                            if ("small".Equals(tmpValue))
                            {
                                this.optionInfo.smallFont = reader.GetAttribute("name");
                                tmpValue = reader.GetAttribute("size");
                                try
                                {
                                    this.optionInfo.smallSize = decimal.Parse(tmpValue);
                                    // Sizes outside 6..50, and values that do not parse (in the
                                    // current culture), fall back to that slot's default: 12
                                    // small, 20 normal, 28 large. Example: "60" for normal becomes
                                    // 20.
                                    if (optionInfo.smallSize < 6 || optionInfo.smallSize > 50)
                                    {
                                        optionInfo.smallSize = 12;
                                    }
                                }
                                catch (Exception)
                                {
                                    optionInfo.smallSize = 12;
                                }
                            }
                            else if ("normal".Equals(tmpValue))
                            {
                                this.optionInfo.normalFont = reader.GetAttribute("name");
                                tmpValue = reader.GetAttribute("size");
                                try
                                {
                                    this.optionInfo.normalSize = decimal.Parse(tmpValue);
                                    if (optionInfo.normalSize < 6 || optionInfo.normalSize > 50)
                                    {
                                        optionInfo.normalSize = 20;
                                    }
                                }
                                catch (Exception)
                                {
                                    optionInfo.normalSize = 20;
                                }
                            }
                            else if ("large".Equals(tmpValue))
                            {
                                this.optionInfo.largeFont = reader.GetAttribute("name");
                                tmpValue = reader.GetAttribute("size");
                                try
                                {
                                    this.optionInfo.largeSize = decimal.Parse(tmpValue);
                                    if (optionInfo.largeSize < 6 || optionInfo.largeSize > 50)
                                    {
                                        optionInfo.largeSize = 28;
                                    }
                                }
                                catch (Exception)
                                {
                                    optionInfo.largeSize = 28;
                                }
                            }
                        }
                        else if (reader.LocalName.Equals("commentSpeed"))
                        {
                            if (this.optionInfo == null)
                            {
                                throw new Exception("実況履歴ファイル不正(Code171)");
                            }
                            if (!bViewOption)
                            {
                                throw new Exception("実況履歴ファイル不正(Code172)");
                            }

                            tmpValue = reader.GetAttribute("rate");
                            try
                            {
                                // Speeds outside 20..500, or values that fail to parse, become
                                // 100; "10" for example becomes 100.
                                optionInfo.commentSpeed = decimal.Parse(tmpValue);
                                if (optionInfo.commentSpeed < 20 || optionInfo.commentSpeed > 500)
                                {
                                    optionInfo.commentSpeed = 100;
                                }
                            }
                            catch (Exception)
                            {
                                optionInfo.commentSpeed = 100;
                            }
                        }
                        else if (reader.LocalName.Equals("upDownViewTime"))
                        {
                            if (this.optionInfo == null)
                            {
                                throw new Exception("実況履歴ファイル不正(Code181)");
                            }
                            if (!bViewOption)
                            {
                                throw new Exception("実況履歴ファイル不正(Code182)");
                            }
                            tmpValue = reader.GetAttribute("time");
                            try
                            {
                                // Times outside 1..10 fall back to
                                // OverlayOptionInfo.defalutUpdownViewTime, but a missing or
                                // non-numeric time throws Code183 instead of defaulting.
                                optionInfo.upDownViewTime = decimal.Parse(tmpValue);
                                if (optionInfo.upDownViewTime < 1 || optionInfo.upDownViewTime > 10)
                                {
                                    optionInfo.upDownViewTime = OverlayOptionInfo.defalutUpdownViewTime;
                                }
                            }
                            catch (Exception)
                            {
                                throw new Exception("実況履歴ファイル不正(Code183)");
                            }
                        }
                        else if (reader.LocalName.Equals("commentColor"))
                        {
                            if (this.optionInfo == null)
                            {
                                throw new Exception("実況履歴ファイル不正(Code191)");
                            }
                            if (!bViewOption)
                            {
                                throw new Exception("実況履歴ファイル不正(Code192)");
                            }
                            tmpValue = reader.GetAttribute("value");
                            // The color text must pass DalvoDexUtils.checkColor, or the load stops
                            // with Code193.
                            if (!DalvoDexUtils.checkColor(tmpValue))
                            {
                                throw new Exception("実況履歴ファイル不正(Code193)");
                            }
                            optionInfo.commentColor = tmpValue;
                        }
                        else if (reader.LocalName.Equals("commentShadow"))
                        {
                            // No optionInfo check is needed here: bViewOption can only be true
                            // after a viewOption element, which itself requires optionInfo.
                            if (!bViewOption)
                            {
                                throw new Exception("オプションファイル不正(Code201)");
                            }
                            tmpValue = reader.GetAttribute("value");
                            try
                            {
                                // value is a required boolean; a missing attribute gives null and
                                // bool.Parse throws.
                                optionInfo.commentShadow = bool.Parse(tmpValue);
                            }
                            catch (Exception)
                            {
                                throw new Exception("オプションファイル不正(Code202)");
                            }

                        }
                        else if (reader.LocalName.Equals("liveMediaOption"))
                        {
                            if (this.optionInfo == null)
                            {
                                throw new Exception("実況履歴ファイル不正(Code211)");
                            }
                            // Opens the section that media2ch, twitterOption and asciiArtView
                            // require.
                            bLiveMediaOption = true;
                        }
                        else if (reader.LocalName.Equals("media2ch"))
                        {
                            if (this.optionInfo == null)
                            {
                                throw new Exception("実況履歴ファイル不正(Code221)");
                            }
                            if (!bLiveMediaOption)
                            {
                                throw new Exception("実況履歴ファイル不正(Code222)");
                            }
                            // The board type from livemedia decides which of the three 2ch option
                            // slots this element fills, so a livemedia element earlier in the file
                            // changes where these values land.
                            Option2ch option2chInfo = new Option2ch();
                            option2chInfo.boardType = boardType;
                            switch( boardType )
                            {
                                case Board2chType.net:
                                    optionInfo.option2chnet = option2chInfo;
                                    break;
                                case Board2chType.open:
                                    optionInfo.optionOpen2ch = option2chInfo;
                                    break;
                                case Board2chType.sc:
                                    optionInfo.option2chsc = option2chInfo;
                                    break;
                            }

                            tmpValue = reader.GetAttribute("nextRes");
                            try
                            {
                                // A missing or bad nextRes becomes 900 and a missing or bad
                                // interval becomes 5000.
                                option2chInfo.nextListViewPos = int.Parse(tmpValue);
                            }
                            catch (Exception)
                            {
                                option2chInfo.nextListViewPos = 900;
                            }
                            tmpValue = reader.GetAttribute("interval");
                            try
                            {
                                option2chInfo.TimeLineInterval = int.Parse(tmpValue);
                            }
                            catch (Exception)
                            {
                                option2chInfo.TimeLineInterval = 5000;
                            }
                            tmpValue = reader.GetAttribute("range");
                            try
                            {
                                // tmpCount is reused as scratch here; filelist resets it when it
                                // opens, so the file skip count is not affected. A missing range
                                // leaves the default.
                                tmpCount = int.Parse(tmpValue);
                                option2chInfo.TimeLineRange = tmpCount;
                            }
                            catch (Exception)
                            {
                                // 過去互換属性不存在時は処理なし
                            }

                            // A missing autoSelectMode means none; newest, oldest, most and fewest
                            // map to their modes, and any other text stops the load.
                            tmpValue = reader.GetAttribute("autoSelectMode");
                            if (tmpValue == null)
                            {
                                option2chInfo.autoThreadSelectMode = AutoThreadSelectMode.none;
                            }
                            else if ("newest".Equals(tmpValue))
                            {
                                option2chInfo.autoThreadSelectMode = AutoThreadSelectMode.newest;
                            }
                            else if ("oldest".Equals(tmpValue))
                            {
                                option2chInfo.autoThreadSelectMode = AutoThreadSelectMode.oldest;
                            }
                            else if ("most".Equals(tmpValue))
                            {
                                option2chInfo.autoThreadSelectMode = AutoThreadSelectMode.most;
                            }
                            else if ("fewest".Equals(tmpValue))
                            {
                                option2chInfo.autoThreadSelectMode = AutoThreadSelectMode.fewest;
                            }
                            else
                            {
                                throw new Exception("実況履歴ファイル不正(Code231)");
                            }
                        }
                        else if (reader.LocalName.Equals("twitterOption"))
                        {
                            if (this.optionInfo == null)
                            {
                                throw new Exception("実況履歴ファイル不正(Code241)");
                            }

                            if (!bLiveMediaOption)
                            {
                                throw new Exception("実況履歴ファイル不正(Code242)");
                            }
                            // A missing or bad interval becomes 1000; a missing range leaves the
                            // existing value.
                            tmpValue = reader.GetAttribute("interval");
                            try
                            {
                                optionInfo.twitter.TimeLineInterval = int.Parse(tmpValue);
                            }
                            catch (Exception)
                            {
                                optionInfo.twitter.TimeLineInterval = 1000;
                            }
                            tmpValue = reader.GetAttribute("range");
                            try
                            {
                                tmpCount = int.Parse(tmpValue);
                                optionInfo.twitter.TimeLineRange = tmpCount;
                            }
                            catch (Exception)
                            {
                                // 過去互換属性不存在時は処理なし
                            }
                        }
                        else if( reader.LocalName.Equals("asciiArtView"))
                        {
                            // Needs an open liveMediaOption, which in turn required optionInfo.
                            // sethidden and AACount are optional, but AAChar is stored as given,
                            // so a missing attribute stores null.
                            if ( ! bLiveMediaOption)
                            {
                                throw new Exception("実況履歴ファイル不正(Code251)");
                            }
                            tmpValue = reader.GetAttribute("sethidden");
                            try
                            {
                                this.optionInfo.realive.NotVisibleAAFlag = bool.Parse(tmpValue);
                            }
                            catch( Exception )
                            {
                                // 過去互換属性不存在時は処理なし
                            }
                            optionInfo.realive.AAChars = reader.GetAttribute("AAChar");
                            tmpValue = reader.GetAttribute("AACount");
                            try
                            {
                                optionInfo.realive.LeastAACharCount = int.Parse(tmpValue);
                            }
                            catch( Exception )
                            {
                                // 過去互換属性不存在時は処理なし
                            }
                        }
                        else if (reader.LocalName.Equals("NGList"))
                        {
                            // Starts a new list, so NG entries from any earlier NGList are
                            // dropped.
                            bNG = true;
                            this.ngList = new List<NGInfo>();
                        }
                        else if( reader.LocalName.Equals("NGInfo"))
                        {
                            if( ! bNG )
                            {
                                throw new Exception("実況履歴ファイル不正(Code271)");
                            }
                            NGInfo ngInfo = new NGInfo();

                            // Each entry needs type "id" or "comment", a non-blank text and a
                            // boolean regexp.
                            tmpValue = reader.GetAttribute("type");
                            if( "id".Equals( tmpValue ))
                            {
                                ngInfo.ngType = NGInfoType.id;
                            }
                            else if( "comment".Equals( tmpValue ))
                            {
                                ngInfo.ngType = NGInfoType.comment;
                            }
                            else
                            {
                                throw new Exception("実況履歴ファイル不正(Code272)");
                            }

                            tmpValue = reader.GetAttribute("text");
                            if (tmpValue == null || tmpValue.Trim().Length == 0)
                            {
                                throw new Exception("実況履歴ファイル不正(Code273)");
                            }
                            ngInfo.text = tmpValue;

                            tmpValue = reader.GetAttribute("regexp");
                            try
                            {
                                ngInfo.isRegExp = bool.Parse(tmpValue);
                            }
                            catch (Exception)
                            {
                                throw new Exception("実況履歴ファイル不正(Code274)");
                            }
                            // Entries that NGUtils.isNGSet reports as already present are not
                            // added a second time.
                            if( ! NGUtils.isNGSet( ngInfo, this.ngList ))
                            {
                                this.ngList.Add(ngInfo);
                            }
                        }
                        else if (reader.LocalName.Equals("graphViewOption"))
                        {
                            if (this.optionInfo == null)
                            {
                                throw new Exception("実況履歴ファイル不正(Code281)");
                            }
                            // Opens the graph section for the graph elements below and marks the
                            // record as carrying graph options.
                            bGraph = true;
                            this.isGraphOption = true;

                            tmpValue = reader.GetAttribute("left");
                            // Each position and size attribute is optional, but when one is
                            // present it must be an integer.
                            if (tmpValue != null)
                            {
                                try
                                {
                                    this.optionInfo.graphViewOption.left = int.Parse(tmpValue);
                                }
                                catch
                                {
                                    throw new Exception("実況履歴ファイル不正(Code282)");
                                }
                            }
                            tmpValue = reader.GetAttribute("top");
                            if (tmpValue != null)
                            {
                                try
                                {
                                    this.optionInfo.graphViewOption.top = int.Parse(tmpValue);
                                }
                                catch
                                {
                                    throw new Exception("実況履歴ファイル不正(Code283)");
                                }
                            }
                            tmpValue = reader.GetAttribute("width");
                            if (tmpValue != null)
                            {
                                try
                                {
                                    this.optionInfo.graphViewOption.width = int.Parse(tmpValue);
                                }
                                catch
                                {
                                    throw new Exception("実況履歴ファイル不正(Code284)");
                                }
                            }
                            tmpValue = reader.GetAttribute("height");
                            if (tmpValue != null)
                            {
                                try
                                {
                                    this.optionInfo.graphViewOption.height = int.Parse(tmpValue);
                                }
                                catch
                                {
                                    throw new Exception("実況履歴ファイル不正(Code285)");
                                }
                            }
                        }
                        else if (reader.LocalName.Equals("commentGraph"))
                        {
                            if (this.optionInfo == null)
                            {
                                throw new Exception("実況履歴ファイル不正(Code291)");
                            }
                            if (!bGraph)
                            {
                                throw new Exception("実況履歴ファイル不正(Code292)");
                            }
                            tmpValue = reader.GetAttribute("color");
                            // Graph colors must pass checkColor, as the comment color does.
                            if (!DalvoDexUtils.checkColor(tmpValue))
                            {
                                throw new Exception("実況履歴ファイル不正(Code293)");
                            }
                            this.optionInfo.graphViewOption.commentGraphColor = tmpValue;
                        }
                        else if (reader.LocalName.Equals("timeLineGraph"))
                        {
                            if (this.optionInfo == null)
                            {
                                throw new Exception("実況履歴ファイル不正(Code301)");
                            }
                            if (!bGraph)
                            {
                                throw new Exception("実況履歴ファイル不正(Code302)");
                            }
                            // view is a required boolean: a missing value gives null and becomes
                            // Code303.
                            tmpValue = reader.GetAttribute("view");
                            try
                            {
                                this.optionInfo.graphViewOption.isTimeLine = bool.Parse(tmpValue);
                            }
                            catch
                            {
                                throw new Exception("実況履歴ファイル不正(Code303)");
                            }
                            tmpValue = reader.GetAttribute("color");
                            if (!DalvoDexUtils.checkColor(tmpValue))
                            {
                                throw new Exception("実況履歴ファイル不正(Code304)");
                            }
                            this.optionInfo.graphViewOption.timeLineColor = tmpValue;
                        }
                        else if (reader.LocalName.Equals("sumGraph"))
                        {
                            if (this.optionInfo == null)
                            {
                                throw new Exception("実況履歴ファイル不正(Code311)");
                            }
                            if (!bGraph)
                            {
                                throw new Exception("実況履歴ファイル不正(Code312)");
                            }
                            tmpValue = reader.GetAttribute("view");
                            try
                            {
                                this.optionInfo.graphViewOption.isSumGraph = bool.Parse(tmpValue);
                            }
                            catch
                            {
                                throw new Exception("実況履歴ファイル不正(Code313)");
                            }
                            tmpValue = reader.GetAttribute("color");
                            if (!DalvoDexUtils.checkColor(tmpValue))
                            {
                                throw new Exception("実況履歴ファイル不正(Code314)");
                            }
                            this.optionInfo.graphViewOption.sumGraphColor = tmpValue;
                        }
                        else if (reader.LocalName.Equals("liveGraphOption"))
                        {
                            if (this.optionInfo == null)
                            {
                                throw new Exception("実況履歴ファイル不正(Code321)");
                            }
                            if (!bGraph)
                            {
                                throw new Exception("実況履歴ファイル不正(Code322)");
                            }
                            tmpValue = reader.GetAttribute("mode");
                            // The chart mode must be "realtime" or "all".
                            if ("realtime".Equals(tmpValue))
                            {
                                this.optionInfo.graphViewOption.chartViewMode = LiveChartViewEnum.realtime;
                            }
                            else if ("all".Equals(tmpValue))
                            {
                                this.optionInfo.graphViewOption.chartViewMode = LiveChartViewEnum.allview;
                            }
                            else
                            {
                                throw new Exception("実況履歴ファイル不正(Code323)");
                            }

                            tmpValue = reader.GetAttribute("range");
                            try
                            {
                                // range must be an integer from 1 to 60. The bare catch below also
                                // catches the Code324 exception, so an out-of-range value is
                                // reported as Code325; "0" and "61" both end that way.
                                tmpCount = int.Parse(tmpValue);
                                if (tmpCount < 1 || tmpCount > 60)
                                {
                                    throw new Exception("実況履歴ファイル不正(Code324)");
                                }
                                this.optionInfo.graphViewOption.liveGraphViewRange = tmpCount;
                            }
                            catch
                            {
                                throw new Exception("実況履歴ファイル不正(Code325)");
                            }
                            tmpValue = reader.GetAttribute("interval");
                            try
                            {
                                // interval is optional; when given it must be a decimal from 1 to
                                // 60, and the Code326 exception is likewise caught and reported as
                                // Code327.
                                if (tmpValue != null)
                                {
                                    decimal interval = decimal.Parse(tmpValue);
                                    if (interval < 1 || interval > 60)
                                    {
                                        throw new Exception("実況履歴ファイル不正(Code326)");
                                    }
                                    this.optionInfo.graphViewOption.graphViewInterval = interval;
                                }
                            }
                            catch
                            {
                                throw new Exception("実況履歴ファイル不正(Code327)");
                            }
                        }

                        // 空要素は終了タグが来ないためここで階層を戻す
                        if (reader.IsEmptyElement)
                        {
                            // Only filelist and NGList have their flags cleared here; for an empty
                            // section element no child can follow inside it anyway.
                            nCount--;
                            if (reader.LocalName.Equals("filelist"))
                            {
                                bFilelist = false;
                            }
                            else if (reader.LocalName.Equals("NGList"))
                            {
                                bNG = false;
                            }
                        }
                    }
                    else if (reader.NodeType == XmlNodeType.EndElement)
                    {
                        if (reader.LocalName.Equals("history"))
                        {
                            // Makes sure a loaded record always has options: a history closing
                            // without optionInfo gets a default object.
                            if (this.optionInfo == null)
                            {
                                this.optionInfo = new OverlayOptionInfo();
                            }
                        }
                        else if( reader.LocalName.Equals("overlay"))
                        {
                            // Closing a section clears its flag, so a child element after the
                            // section has closed is rejected.
                            bDiff = false;
                        }
                        else if (reader.LocalName.Equals("livemedia"))
                        {
                            bMedia = false;
                        }
                        else if (reader.LocalName.Equals("filelist"))
                        {
                            bFilelist = false;
                        }
                        else if (reader.LocalName.Equals("viewOption"))
                        {
                            bViewOption = false;
                        }
                        else if (reader.LocalName.Equals("liveMediaOption"))
                        {
                            bLiveMediaOption = false;
                        }
                        else if (reader.LocalName.Equals("NGList"))
                        {
                            bNG = false;
                        }
                        else if (reader.LocalName.Equals("graphViewOption"))
                        {
                            bGraph = false;
                        }
                        // Every end tag steps the depth back, so the depth of the next sibling
                        // element matches what checkElement expects.
                        nCount--;
                    }
                }
                // Set only after the whole file has been read without an exception.
                isLoad = true;
            }
            catch (Exception ex)
            {
                // Any exception in the pass marks the record as failed to load and is thrown on to
                // the caller.
                isLoadError = true;
                throw ex;
            }
            finally
            {
                // The reader is closed on every path, including the early returns, where it is
                // still null.
                if (reader != null)
                {
                    reader.Close();
                }
            }
        }

        /// <summary>
        /// xmlファイル妥当性チェック
        /// </summary>
        /// <param name="reader">read中XmlTextReader</param>
        /// <returns>true:妥当 false:不当</returns>
        private bool checkElement(XmlTextReader reader, int nCount)
        {
            // Whitelist of element names for each depth: 1 is history only; 2 its sections; 3 the
            // section children; 4 their children. Any other depth returns false. Only the name and
            // depth are checked, not the parent, so the b-flags in loadFromFile enforce nesting.
            bool bRet = false;

            /// 不当妥当性チェック
            switch (nCount)
            {
                // Depth 1 must be the history root.
                case 1:
                    if (reader.LocalName.Equals("history"))
                    {
                        bRet = true;
                    }
                    break;
                // Depth 2 holds the top sections. Example: a file element directly under history
                // arrives at depth 2, is not listed here, and ends the load with Code001.
                case 2:
                    if (reader.LocalName.Equals("dalvodex")
                        || reader.LocalName.Equals("live")
                        || reader.LocalName.Equals("optionInfo")
                        || reader.LocalName.Equals("filelist"))
                    {
                        bRet = true;
                    }
                    break;
                // Depth 3 holds the section children, including file under filelist and NGList
                // under optionInfo.
                case 3:
                    if (reader.LocalName.Equals("realive")
                        || reader.LocalName.Equals("application")
                        || reader.LocalName.Equals("overlay")
                        || reader.LocalName.Equals("livemedia")
                        || reader.LocalName.Equals("viewOption")
                        || reader.LocalName.Equals("liveMediaOption")
                        || reader.LocalName.Equals("file")
                        || reader.LocalName.Equals("graphViewOption")
                        || reader.LocalName.Equals("NGList"))
                    {
                        bRet = true;
                    }
                    break;
                // Depth 4 is the deepest level allowed; anything nested below these elements fails
                // the check.
                case 4:
                    if (reader.LocalName.Equals("diff")
                        || reader.LocalName.Equals("live2ch")
                        || reader.LocalName.Equals("twitter")
                        || reader.LocalName.Equals("niconico")
                        || reader.LocalName.Equals("font")
                        || reader.LocalName.Equals("commentColor")
                        || reader.LocalName.Equals("upDownViewTime")
                        || reader.LocalName.Equals("commentShadow")
                        || reader.LocalName.Equals("commentSpeed")
                        || reader.LocalName.Equals("media2ch")
                        || reader.LocalName.Equals("twitterOption")
                        || reader.LocalName.Equals("asciiArtView")
                        || reader.LocalName.Equals("commentGraph")
                        || reader.LocalName.Equals("timeLineGraph")
                        || reader.LocalName.Equals("sumGraph")
                        || reader.LocalName.Equals("liveGraphOption")
                        || reader.LocalName.Equals("NGInfo"))
                    {
                        bRet = true;
                    }
                    break;
            }
            // False unless the name matched the list for its depth.
            return bRet;
        }
    }
}
