/*
 * Keeps the root level of a bookmark tree of favorites and nested folders, keeps it in step with a
 * WinForms drop-down menu, and stores it as XML in bookmark.xml under the startup folder. Edits go
 * through add, remove, cut and the up/down moves, which change itemlist and, where a menu item
 * exists, topMenuItem's DropDownItems in matching order. saveToFile hands FileSave to
 * SaveFileUtils as a callback. FileSave then walks the tree through SaveChild and
 * saveCommentUrlInfo, writing an element for each folder, bookmark, comment source and
 * live-history detail. loadFromFile clears the list and rebuilds it in one forward pass of an
 * XmlTextReader, tracking with stacks and local state which folder, bookmark, comment and history
 * each element belongs to. add and loadFromFile report problems by setting numbered messages on
 * the shared ErrorInfo singleton instead of throwing to the caller.
 */
using System;
using System.IO;
using System.Windows.Forms;
using System.Collections.Generic;
using System.Xml;
using System.Globalization;
using System.Text;


using DalvoDex.player.core;
using DalvoDex.player.utils;

using DalvoDex.overlay.data;
using DalvoDex.overlay.NicoLiveAPI;
using DalvoDex.overlay.utils;

using Quarivex.lib.lib2ch;

namespace DalvoDex.player.data
{

    /// <summary>
    /// Folder entries hold their own children in favorList, and this class holds only the root
    /// level. The name checks, add, remove, cut and the moves look only at that root list. The id
    /// search methods (isFavoriteIdCheck, getFavoriteInfo) descend through every folder
    /// depth-first.
    /// </summary>
    public class FavoriteList
    {

        /// <summary>
        /// ブックマークファイル名（メインファイル）
        /// </summary>
        internal const string bookmark_file = "bookmark.xml";

        /// <summary>
        /// ファイルバージョン
        /// </summary>
        internal const string file_version_1 = "1.0";

        /// <summary>
        /// ファイルバージョン
        /// </summary>
        internal const string file_version_2 = "2.0";

        /// <summary>
        /// ファイルバージョン
        /// </summary>
        internal const string file_version_4 = "4.0";

        /// <summary>
        /// Versions 4.0, 5.0 and 5.1 require every bookmark element to carry an id, and a missing
        /// id fails the load with Code001. Every version constant is compared by exact string
        /// equality against the root element's version attribute, so a value such as "5" matches
        /// none of them.
        /// </summary>
        internal const string file_version_5 = "5.0";

        internal const string file_version_5_1 = "5.1";

        internal const string file_version_5_2 = "5.2";

        /// <summary>
        /// A file marked 6.0, like any version string not named in loadFromFile's checks, gets
        /// neither id generation nor the Code001 rejection, so a bookmark there without an id keeps
        /// a null id.
        /// </summary>
        internal const string file_version_6_0 = "6.0";

        /// <summary>
        /// The version FileSave stamps on the root element. 5.2 is not among the versions tested in
        /// loadFromFile, so a file saved here is parsed with no id generation and no Code001 check.
        /// The writer emits an id attribute on every bookmark.
        /// </summary>
        private const string file_version = "5.2";


        /// <summary>
        /// Starts with an empty root list. topMenuItem stays null until a caller assigns it, and it
        /// must be set before remove, or before cut on an item that has an oldMenuItem, since both
        /// use its DropDownItems.
        /// </summary>
        public FavoriteList()
        {
            this.itemlist = new List<FavoriteInfo>();
        }

        /// <summary>
        /// 取得、更新用プロパティー（リストの項目）
        /// </summary>
        public List<FavoriteInfo> itemlist { get; private set; }

        /// <summary>
        /// 取得、更新用プロパティー（親メニュー）
        /// </summary>
        public ToolStripMenuItem topMenuItem { get; set; }

        /// <summary>
        /// 取得、更新用プロパティー（ファイルのバージョン）
        /// </summary>
        public decimal fileVersion { get; set; }


        /// <summary>
        /// Appends an item at root level unless its name collides with a root item, returning the
        /// new index or -1. Only the root list is checked, so the same name inside a folder does
        /// not count as a duplicate.
        /// </summary>
        public int add(FavoriteInfo favoriteInfo)
        {
            ErrorInfo errorInfo = ErrorInfo.Instance;
            // The shared error state is reset first so that a caller seeing -1 reads the error
            // from this call and not a stale one.
            errorInfo.ClearError();
            for (int i = 0; i < this.itemlist.Count; i++)
            {
                FavoriteInfo tmpFavoriteInfo = this.itemlist[i];
                // The rule depends on the new item's kind. A new favorite is compared by
                // favoriteName and a new folder by folderName, against every root item whatever
                // that item's own kind. An item of any other kind is appended without a check.
                if (favoriteInfo.favoriteType == FavoriteType.favorite)
                {
                    if (tmpFavoriteInfo.favoriteName == favoriteInfo.favoriteName)
                    {
                        // Error 11 stays in ErrorInfo for the caller, and -1 tells it the list is
                        // unchanged.
                        errorInfo.setErrorInfo(11
                                            , "お気に入りの名称が重複しています。");
                        return -1;
                    }
                }
                else if (favoriteInfo.favoriteType == FavoriteType.folder)
                {
                    if (tmpFavoriteInfo.folderName == favoriteInfo.folderName)
                    {
                        errorInfo.setErrorInfo(11
                                            , "お気に入りの名称が重複しています。");
                        return -1;
                    }
                }
            }
            this.itemlist.Add(favoriteInfo);

            // The item always lands in the last slot, so with three items already present it is
            // stored at, and the method returns, index 3.
            return itemlist.Count - 1;
        }


        /// <summary>
        /// Deletes an item for good. A favorite's backing file is removed from disk, a folder is
        /// emptied child by child, and then the item leaves both the root list and the menu. A null
        /// argument does nothing.
        /// </summary>
        public void remove(FavoriteInfo favoriteInfo)
        {
            if (favoriteInfo == null)
            {
                return;
            }
            switch (favoriteInfo.favoriteType)
            {
                case FavoriteType.favorite:
                    // The file is deleted only when a name is set and the file exists, so a
                    // bookmark whose file is already gone is removed without error.
                    if (favoriteInfo.favoriteFileName != null
                     && File.Exists(favoriteInfo.favoriteFileName))
                    {
                        File.Delete(favoriteInfo.favoriteFileName);
                    }
                    break;
                case FavoriteType.folder:
                    // Each pass takes the first child and hands it to the folder's own remove. The
                    // loop ends only when that call shrinks favorList, and it ends at once for an
                    // empty folder.
                    while (true) {
                        if (favoriteInfo.favorList.Count <= 0) {
                            break;
                        }

                        FavoriteInfo childInfo = favoriteInfo.favorList[0];
                        favoriteInfo.remove(childInfo);
                    }
                    break;
            }

            // Both removals are by reference. topMenuItem must be assigned by now because its
            // drop-down is used here without a check.
            this.itemlist.Remove(favoriteInfo);
            topMenuItem.DropDownItems.Remove(favoriteInfo.menuItem);
        }

        /// <summary>
        /// Detaches an item from the root list without deleting anything. Unlike remove, a
        /// favorite's file and a folder's children are kept, so the item can be placed elsewhere. A
        /// null argument does nothing.
        /// </summary>
        public void cut(FavoriteInfo favoriteInfo)
        {
            if (favoriteInfo == null)
            {
                return;
            }
            this.itemlist.Remove(favoriteInfo);
            // The menu entry dropped here is oldMenuItem, not menuItem. Setting oldMenuItem to
            // null afterwards means a second cut of the same item leaves the menu alone.
            if (favoriteInfo.oldMenuItem != null)
            {
                topMenuItem.DropDownItems.Remove(favoriteInfo.oldMenuItem);
                favoriteInfo.oldMenuItem = null;
            }
        }

        /// <summary>
        /// Returns true when stName is free, which is the opposite polarity to isNameCheck. Only
        /// each root item's favoriteName is compared, and the error state is cleared but never set
        /// here.
        /// </summary>
        public bool checkName(string stName)
        {

            ErrorInfo errorInfo = ErrorInfo.Instance;
            errorInfo.ClearError();
            for (int i = 0; i < this.itemlist.Count; i++)
            {
                FavoriteInfo tmpFavoriteInfo = this.itemlist[i];
                if (tmpFavoriteInfo.favoriteName == stName)
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Builds the same startup-path file name that loadFromFile reads, so a save followed by a
        /// load round-trips through one file.
        /// </summary>
        public virtual void saveToFile()
        {
            ErrorInfo.Instance.ClearError();
            string stFileName = DalvoDexUtils.getStartupPath()
                            + "\\"
                            + bookmark_file;

            string stName = "お気に入りファイル";

            // The helper receives a display name, the full path and FileSave as a callback.
            // FileSave writes to whatever path the helper passes it.
            SaveFileUtils.saveToFile(
                    stName,
                    stFileName,
                    this.FileSave);
        }

        /// <summary>
        /// Writes the whole tree as UTF-8 XML: a standalone document with one bookmarklist root
        /// holding a child element per root item. Exceptions are not caught here and reach
        /// SaveFileUtils after the finally block runs.
        /// </summary>
        internal virtual void FileSave(string stFileName)
        {
            int i;

            FavoriteInfo favorInfo;
            XmlTextWriter writer = null;
            
            try
            {
                // Opening the writer creates or overwrites the file. If this throws, writer stays
                // null and the finally block has nothing to close.
                writer = new XmlTextWriter(stFileName, System.Text.Encoding.UTF8);
                //ファイルのインデントを整える
                writer.Formatting = Formatting.Indented;

                //xmlの開始
                writer.WriteStartDocument(true);

                // The root carries the fixed file_version string, whatever version the file had
                // when it was loaded.
                writer.WriteStartElement("bookmarklist");
                writer.WriteAttributeString("version", file_version);

                // Root items are written in list order, which is also the order loadFromFile
                // appends them back.
                for (i = 0; i < this.itemlist.Count; i++)
                {
                    favorInfo = this.itemlist[i];
                    SaveChild(favorInfo, writer);
                }

                writer.WriteEndElement();
            }
            finally
            {
                // Runs on success and failure alike so the file handle is always released once the
                // writer exists. An exception still propagates after the close.
                if (writer != null)
                {
                    writer.Flush();
                    writer.Close();
                }
            }
        }

        /// <summary>
        /// Writes one tree node. A favorite becomes a bookmark element with its comment sources
        /// and, for a DVD, its chapters nested inside. A folder becomes a folder element whose
        /// children are written through recursion in favorList order, so nesting depth in the file
        /// matches the tree.
        /// </summary>
        private void SaveChild(FavoriteInfo favorInfo, XmlTextWriter writer)
        {
            int i;
            if (favorInfo.favoriteType == FavoriteType.favorite)
            {

                writer.WriteStartElement("bookmark");
                writer.WriteAttributeString("id", favorInfo.favoriteId);

                // Zero ticks is DateTime's default value and stands for "no date set". The
                // attribute is then omitted and the loader leaves registerDate as it is. The
                // invariant-culture pattern here pairs with the ParseExact call in loadFromFile.
                if (favorInfo.registerDate.Ticks > 0)
                {
                    writer.WriteAttributeString("registerDate", favorInfo.registerDate.ToString("yyyy-MM-dd HH:mm:ss", DateTimeFormatInfo.InvariantInfo));
                }

                // Only movie and DVD media get type, name, color, shadow and their children. For
                // any other media type the bookmark element carries just id and, if set,
                // registerDate.
                switch (favorInfo.playMediaInfo.mediaType)
                {
                    case PlayerMediaType.movie:

                        // The type attribute holds the numeric value of PlayMediaType, which the
                        // loader reads back with int.Parse. A movie is stored under the video
                        // value.
                        writer.WriteAttributeString("type", ((int)PlayMediaType.video).ToString());
                        writer.WriteAttributeString("name", favorInfo.favoriteName);
                        writer.WriteAttributeString("filename", favorInfo.playMediaInfo.fileName);
                        writer.WriteAttributeString("color", favorInfo.commentColor);
                        // bool.ToString yields True or False, which Boolean.Parse accepts
                        // case-insensitively on load.
                        writer.WriteAttributeString("shadow", favorInfo.commentShadow.ToString());

                        for (i = 0; i < favorInfo.portalList.Count; i++)
                        {
                            saveCommentUrlInfo(favorInfo, favorInfo.portalList[i], writer);
                        }
                        break;

                    case PlayerMediaType.dvd:

                        writer.WriteAttributeString("type", ((int)PlayMediaType.dvd).ToString());
                        writer.WriteAttributeString("name", favorInfo.favoriteName);
                        writer.WriteAttributeString("dvddrive", favorInfo.playMediaInfo.DVDDrive);
                        writer.WriteAttributeString("color", favorInfo.commentColor);
                        writer.WriteAttributeString("shadow", favorInfo.commentShadow.ToString());

                        for (i = 0; i < favorInfo.portalList.Count; i++)
                        {
                            saveCommentUrlInfo(favorInfo, favorInfo.portalList[i], writer);
                        }

                        // Each DVD track becomes a chapter element in trackList order. On load,
                        // chapters are appended to the same bookmark's track list in that order.
                        for (i = 0; i < favorInfo.playMediaInfo.trackList.Count; i++)
                        {
                            TrackInfo tinf = favorInfo.playMediaInfo.trackList[i];
                            writer.WriteStartElement("chapter");
                            writer.WriteAttributeString("name", tinf.TrackName);
                            writer.WriteAttributeString("url", tinf.SourceURL);
                            // The flag is written as yes/no. The loader treats any value other
                            // than exactly "yes", including a missing attribute, as false.
                            if (tinf.commentTarget)
                            {
                                writer.WriteAttributeString("target", "yes");
                            }
                            else
                            {
                                writer.WriteAttributeString("target", "no");
                            }
                            writer.WriteEndElement();
                        }
                        break;
                }
                writer.WriteEndElement();
            }
            else if (favorInfo.favoriteType == FavoriteType.folder)
            {
                // Folders store only their name. Their ids, menu items and parent links are
                // rebuilt on load from the nesting.
                writer.WriteStartElement("folder");
                writer.WriteAttributeString("name", favorInfo.folderName);

                foreach (FavoriteInfo childInfo in favorInfo.favorList)
                {
                    SaveChild(childInfo, writer);
                }
                writer.WriteEndElement();
            }
        }

        /// <summary>
        /// Writes one comment element for a comment source: attributes chosen by its media type,
        /// then for a live-history source a nested realivehistory subtree, then one commentshift
        /// element per shift entry. loadFromFile expects this nesting and rejects commentshift,
        /// realivehistory and their children outside a comment.
        /// </summary>
        private void saveCommentUrlInfo(FavoriteInfo favorInfo, CommentUrlInfo commentUrlInfo, XmlTextWriter writer)
        {
            writer.WriteStartElement("comment");

            switch (commentUrlInfo.commentMediaType)
            {
                case CommentMediaType.commentUrl:
                    writer.WriteAttributeString("type", "url");
                    writer.WriteAttributeString("commenturl", commentUrlInfo.commentUrl);
                    break;

                case CommentMediaType.realiveHistory:
                    writer.WriteAttributeString("type", "realive");
                    writer.WriteAttributeString("historyid", commentUrlInfo.realiveHistory.historyId);

                    break;

                case CommentMediaType.localFile:
                    writer.WriteAttributeString("type", "localfile");
                    // The four file-type names here are the only ones the loader accepts. Any
                    // other value there fails with Code031.
                    switch (commentUrlInfo.commentFileType)
                    {
                        case CommentFileType.nico:
                            writer.WriteAttributeString("filetype", "nico");
                            break;
                        case CommentFileType.himawari:
                            writer.WriteAttributeString("filetype", "himawari");
                            break;
                        case CommentFileType.momo:
                            writer.WriteAttributeString("filetype", "momo");
                            break;
                        case CommentFileType.nosub:
                            writer.WriteAttributeString("filetype", "nosub");
                            break;
                    }
                    writer.WriteAttributeString("filepath", commentUrlInfo.commentFilePath);
                    break;

            }

            // commentcount is always written. On load, a missing or non-numeric count falls back
            // to 1000.
            writer.WriteAttributeString("commentcount", commentUrlInfo.commentCount.ToString());
            // Start and end are written together or not at all. The loader reads postEnd only when
            // postStart is present and then requires it.
            if (commentUrlInfo.isPostCommentRange)
            {
                writer.WriteAttributeString("postStart", commentUrlInfo.postCommentRange.startTime.ToString());
                writer.WriteAttributeString("postEnd", commentUrlInfo.postCommentRange.endTime.ToString());
            }

            // Only live-history sources carry this subtree. It holds the info record, its date
            // settings, the live medium, the live period, the log file list and the optional NG
            // list, in that order.
            if (commentUrlInfo.commentMediaType == CommentMediaType.realiveHistory)
            {
                RealiveHistory realiveHistory = commentUrlInfo.realiveHistory;
                RealiveInfo realiveInfo = realiveHistory.realiveInfo;

                writer.WriteStartElement("realivehistory");

                writer.WriteAttributeString("id", realiveInfo.Id);
                writer.WriteAttributeString("name", realiveInfo.RealiveName);

                // A tcnote entry needs its tcnoteid. The loader fails with Code064 if that
                // attribute is missing.
                switch (realiveInfo.realiveType)
                {
                    case RealiveType.normal:
                        writer.WriteAttributeString("type", "normal");
                        break;
                    case RealiveType.tcnote:
                        writer.WriteAttributeString("type", "tcnote");
                        writer.WriteAttributeString("tcnoteid", realiveInfo.tcNoteId);
                        break;
                }

                writer.WriteStartElement("realive");
                // These dates use a slash pattern and are read back with DateTime.Parse in
                // loadFromFile, not with the ParseExact pairing used for registerDate.
                writer.WriteAttributeString("setdate", realiveInfo.appInfo.liveDateFlag.ToString());
                writer.WriteAttributeString("date", realiveInfo.appInfo.liveDate.ToString("yyyy/MM/dd HH:mm:ss"));
                writer.WriteAttributeString("isEndDate", realiveInfo.appInfo.isEndDate.ToString());
                // endDate is present only when isEndDate is true, and the loader reads it only in
                // that case.
                if (realiveInfo.appInfo.isEndDate)
                {
                    writer.WriteAttributeString("endDate", realiveInfo.appInfo.endDate.ToString("yyyy/MM/dd HH:mm:ss"));
                }

                writer.WriteEndElement();

                writer.WriteStartElement("livemedia");

                // The chosen medium writes a type attribute on livemedia plus one child element
                // with that medium's settings. For any other media value the livemedia element is
                // written with neither.
                switch (realiveInfo.liveMedia.media)
                {
                    case LiveMediaEnum.live2ch:
                        writer.WriteAttributeString("type", "2ch");
                        writer.WriteStartElement("live2ch");
                        writer.WriteAttributeString("regexp", realiveInfo.liveMedia.useRegExp.ToString());
                        writer.WriteAttributeString("threadname", realiveInfo.liveMedia.thread);
                        writer.WriteAttributeString("boardname", realiveInfo.liveMedia.boardInfo.boardName);
                        writer.WriteAttributeString("boardurl", realiveInfo.liveMedia.boardInfo.boardUrl);
                        writer.WriteEndElement();
                        break;
                    case LiveMediaEnum.twitter:
                        writer.WriteAttributeString("type", "twitter");
                        writer.WriteStartElement("twitter");
                        writer.WriteAttributeString("hash", realiveInfo.liveMedia.HashTag);
                        writer.WriteEndElement();
                        break;
                    case LiveMediaEnum.liveNico:
                        writer.WriteAttributeString("type", "nicojk");
                        writer.WriteStartElement("niconico");
                        
                        // Radio channels also carry a radikoId, read through a cast to
                        // NicoRadioChannelListInfo. TV and BS channels write only the common
                        // fields below.
                        switch (realiveInfo.liveMedia.channelListInfo.channelType)
                        {
                            case NicoChannelType.tv:
                                writer.WriteAttributeString("type", "tv");
                                break;
                            case NicoChannelType.radio:
                                writer.WriteAttributeString("type", "radio");
                                writer.WriteAttributeString("radikoId", ((NicoRadioChannelListInfo)realiveInfo.liveMedia.channelListInfo).radikoId);
                                break;
                            case NicoChannelType.bs:
                                writer.WriteAttributeString("type", "bs");
                                break;
                        }
                        
                        // id and no are written as integers, and the loader parses them with
                        // int.Parse, failing with Code114 or Code115 if they are not numeric.
                        writer.WriteAttributeString("id", realiveInfo.liveMedia.channelListInfo.channelId.ToString());
                        writer.WriteAttributeString("no", realiveInfo.liveMedia.channelListInfo.no.ToString());
                        writer.WriteAttributeString("name", realiveInfo.liveMedia.channelListInfo.channelName);
                        writer.WriteAttributeString("videoId", realiveInfo.liveMedia.channelListInfo.videoId);

                        writer.WriteEndElement();
                        break;
                    default:
                        break;
                }

                writer.WriteEndElement();

                writer.WriteStartElement("live");
                writer.WriteAttributeString("start", realiveHistory.startDate.ToString("yyyy/MM/dd HH:mm:ss"));
                writer.WriteAttributeString("end", realiveHistory.endDate.ToString("yyyy/MM/dd HH:mm:ss"));
                writer.WriteEndElement();

                // count records how many files the list holds, but the loader does not read it: it
                // rebuilds the list from the file elements themselves.
                writer.WriteStartElement("filelist");
                writer.WriteAttributeString("count", realiveHistory.fileList.Count.ToString());
                // A null fileType is filled in on the history object itself, dat for 2ch and xml
                // for the other two media, so saving also changes the in-memory value. These
                // defaults match the ones the loader applies when the attribute is blank.
                if (realiveHistory.realiveInfo.liveMedia.media == LiveMediaEnum.live2ch)
                {
                    if (realiveHistory.fileType == null)
                    {
                        realiveHistory.fileType = "dat";
                    }
                    writer.WriteAttributeString("filetype", realiveHistory.fileType);
                }
                else if (realiveHistory.realiveInfo.liveMedia.media == LiveMediaEnum.twitter)
                {
                    if (realiveHistory.fileType == null)
                    {
                        realiveHistory.fileType = "xml";
                    }
                    writer.WriteAttributeString("filetype", realiveHistory.fileType);
                }
                else if (realiveHistory.realiveInfo.liveMedia.media == LiveMediaEnum.liveNico)
                {
                    if (realiveHistory.fileType == null)
                    {
                        realiveHistory.fileType = "xml";
                    }
                    writer.WriteAttributeString("filetype", realiveHistory.fileType);
                }
                
                
                // Indexes start at 1, so three log files are written as index 1, 2 and 3 in
                // fileList order.
                int counter = 1;
                foreach (string fileName in realiveHistory.fileList)
                {
                    writer.WriteStartElement("file");
                    writer.WriteAttributeString("index", counter.ToString());
                    writer.WriteAttributeString("name", fileName);
                    writer.WriteEndElement();
                    counter++;
                }
                writer.WriteEndElement();

                // The NGList element is written only when the list has entries. On load, a new
                // list is created only when an NGList element appears, so an absent element leaves
                // ngList as RealiveHistory initialises it.
                if (realiveHistory.ngList.Count > 0) {
                    writer.WriteStartElement("NGList");
                    foreach (NGInfo ngInfo in realiveHistory.ngList) {
                        writer.WriteStartElement("NGInfo");
                        switch (ngInfo.ngType) {
                            case NGInfoType.id:
                                writer.WriteAttributeString("type", "id");
                                break;
                            case NGInfoType.comment:
                                writer.WriteAttributeString("type", "comment");
                                break;
                        }
                        writer.WriteAttributeString("text", ngInfo.text);
                        writer.WriteAttributeString("regexp", ngInfo.isRegExp.ToString());
                        writer.WriteEndElement();
                    }
                    writer.WriteEndElement();
                }

                writer.WriteEndElement();

            }
            // Shift entries follow the history subtree inside the same comment element, one per
            // entry in list order.
            foreach (CommentShiftInfo cInfo in commentUrlInfo.commentShiftList)
            {
                writer.WriteStartElement("commentshift");
                writer.WriteAttributeString("position", cInfo.targetPosition.ToString());
                // prev and back carry a shift amount and set carries a view position. The loader
                // requires exactly these attributes for each mode and fails with Code054 to
                // Code056 if they are not numeric.
                switch (cInfo.mode)
                {
                    case CommentShiftMode.noShift:
                        writer.WriteAttributeString("mode", "none");
                        break;
                    case CommentShiftMode.prevShift:
                        writer.WriteAttributeString("mode", "prev");
                        writer.WriteAttributeString("shift", cInfo.shift.ToString());
                        break;
                    case CommentShiftMode.backShift:
                        writer.WriteAttributeString("mode", "back");
                        writer.WriteAttributeString("shift", cInfo.shift.ToString());
                        break;
                    case CommentShiftMode.setTime:
                        writer.WriteAttributeString("mode", "set");
                        writer.WriteAttributeString("viewpos", cInfo.viewPos.ToString());
                        break;
                }
                writer.WriteEndElement();
            }

            // Closing the comment element is what makes the loader reset its current comment
            // source and history.
            writer.WriteEndElement();
        }

        /// <summary>
        /// Rebuilds the whole tree from bookmark.xml in one forward pass. Elements arrive in
        /// document order, so the method keeps the current folder list, bookmark, comment source,
        /// live history and info record in local variables and checks that each element appears
        /// inside the one it belongs to. A misplaced or malformed element throws a coded format
        /// exception, which the outer catch turns into error 12.
        /// </summary>
        public virtual void loadFromFile()
        {

            int commentCount = 0;
            int kind = 0;
            string stData;

            string stVersion = "";
            string stName = "";
            string stFileName = "";
            string stCommentUrl = "";
            string stChapterName = "";
            string stUrl = "";
            string stDVDDrive = "";
            string stColor = "";
            string stTarget = null;
            string stShadow = null;
            string stFavoriteId = null;
            bool isShadow = false;
            bool isTarget = false;

            // wkFavoriteInfo is the latest bookmark or folder started and is kept after its end
            // tag. A comment element attaches to it, and it is null after a bookmark with an
            // unrecognised type, which makes a following comment fail with Code012.
            FavoriteInfo wkFavoriteInfo = null;
            List<TrackInfo> trackList = null;
            // targetList is the list new items are appended to. tragetListList is a stack of those
            // lists with the root list at the bottom, and parentList is a stack of open folders
            // whose top becomes each new item's parent.
            List<FavoriteInfo> targetList = null;
            List<FavoriteInfo> parentList = new List<FavoriteInfo>();
            List<List<FavoriteInfo>> tragetListList = new List<List<FavoriteInfo>>();
            TrackInfo track = null;

            CommentUrlInfo commentUrlInfo = null;
            RealiveHistory realiveHistory = null;
            RealiveInfo realiveInfo = null;
            PlayMediaInfo playMediaInfo = null;

            // These flags mark whether a livemedia, filelist or NGList element is open, so their
            // child elements can be rejected when they appear elsewhere.
            bool isReadyLiveMedia = false;
            bool isStartedFileList = false;
            bool isStartedNGList = false;
            // Counts file entries in the current filelist that were skipped as duplicates or
            // missing from disk. It is reset at every filelist start.
            int deleteFileOffset = 0;

            // The list is cleared before the file is opened and items are appended as they are
            // read. A missing file therefore leaves an empty list, and a failure part way leaves
            // everything read up to that point.
            this.itemlist.Clear();
            XmlTextReader reader = null;

            ErrorInfo errorInfo = ErrorInfo.Instance;
            errorInfo.ClearError();

            try
            {
                String xmlfilename = DalvoDexUtils.getStartupPath() + "\\" + bookmark_file;
                reader = new XmlTextReader(xmlfilename);
                // With no resolver, DTDs or external entities named in the file are not fetched.
                reader.XmlResolver = null;
                // The first Read consumes the leading node, which for files written by FileSave is
                // the XML declaration, before the loop starts examining elements.
                reader.Read();
                targetList = this.itemlist;
                // The root list seeds the stack, so items outside any folder land in itemlist.
                tragetListList.Add(targetList);
                while (reader.Read())
                {
                    if (reader.NodeType == XmlNodeType.Element)
                    {
                        if (reader.LocalName.Equals("bookmarklist"))
                        {
                            // Read from the root element and used by every later version check. A
                            // missing attribute gives null, which matches none of the version
                            // constants.
                            stVersion = reader.GetAttribute("version");
                        }
                        else if (reader.LocalName.Equals("folder"))
                        {
                            stName = reader.GetAttribute("name");
                            // The folder is added to the current list first. Its own favorList
                            // then becomes the current list and is pushed, so the elements that
                            // follow until its end tag land inside it.
                            wkFavoriteInfo = new FavoriteInfo(this, stName);
                            targetList.Add(wkFavoriteInfo);
                            targetList = wkFavoriteInfo.favorList;
                            tragetListList.Add(wkFavoriteInfo.favorList);

                            // A folder's parent is the innermost open folder. At root level
                            // parentList is empty and parent is not set.
                            if (parentList.Count >= 1)
                            {
                                FavoriteInfo parentInfo = parentList[parentList.Count - 1];
                                wkFavoriteInfo.parent = parentInfo;
                            }
                            parentList.Add(wkFavoriteInfo);
                        }
                        else if (reader.LocalName.Equals("bookmark"))
                        {
                            // Id handling by version: a missing id fails the load for 4.0, 5.0 and
                            // 5.1, gets a freshly generated unique id for 1.0 and 2.0, and stays
                            // null for any other version.
                            stFavoriteId = reader.GetAttribute("id");
                            if (stFavoriteId == null)
                            {
                                if (file_version_4.Equals(stVersion)
                                    || file_version_5.Equals(stVersion)
                                    || file_version_5_1.Equals(stVersion))
                                {
                                    throw new Exception("お気に入りファイルのフォーマットが不正です。(Code001)");
                                }
                                else if (file_version_1.Equals(stVersion)
                                    || file_version_2.Equals(stVersion))
                                {
                                    stFavoriteId = makeFavoriteId();
                                }
                            }
                            else
                            {
                                // isFavoriteIdCheck searches everything loaded so far, including
                                // nested folders, so an id that repeats one earlier in the file
                                // fails with Code002.
                                if (isFavoriteIdCheck(stFavoriteId))
                                {
                                    throw new Exception("お気に入りファイルのフォーマットが不正です。(Code002)");
                                }
                            }
                            stName = reader.GetAttribute("name");
                            stFileName = reader.GetAttribute("filename");
                            stDVDDrive = reader.GetAttribute("dvddrive");
                            stColor = reader.GetAttribute("color");
                            // A missing color, or one that checkColor rejects, becomes white
                            // instead of failing the load.
                            if (stColor == null
                                || !DalvoDexUtils.checkColor(stColor))
                            {
                                stColor = "white";
                            }

                            stShadow = reader.GetAttribute("shadow");
                            // A missing or blank shadow means false, but a present value that is
                            // not a boolean fails with Code003.
                            if (stShadow != null
                                && stShadow.Trim().Length > 0)
                            {
                                try
                                {
                                    isShadow = Boolean.Parse(stShadow);
                                }
                                catch (Exception)
                                {
                                    throw new Exception("お気に入りファイルのフォーマットが不正です。(Code003)");
                                }
                            }
                            else
                            {
                                isShadow = false;
                            }


                            stData = reader.GetAttribute("type");
                            try
                            {
                                // A missing or non-numeric type is read as video. An unknown
                                // number creates no entry and the bookmark is skipped.
                                kind = int.Parse(stData);
                            }
                            catch (Exception)
                            {
                                kind = (int)PlayMediaType.video;
                            }

                            switch (kind)
                            {
                                // A video bookmark wraps its file name. A DVD bookmark gets a
                                // fresh track list, passed to the PlayMediaInfo constructor and
                                // held in trackList so that later chapter elements can append to
                                // it.
                                case (int)PlayMediaType.video:
                                    playMediaInfo = new PlayMediaInfo(stFileName);
                                    wkFavoriteInfo = new FavoriteInfo(this, stName, playMediaInfo, stColor);
                                    wkFavoriteInfo.commentShadow = isShadow;
                                    wkFavoriteInfo.favoriteId = stFavoriteId;
                                    wkFavoriteInfo.isLoad = true;
                                    break;

                                case (int)PlayMediaType.dvd:
                                    trackList = new List<TrackInfo>();
                                    playMediaInfo = new PlayMediaInfo(stDVDDrive, trackList);
                                    wkFavoriteInfo = new FavoriteInfo(this, stName, playMediaInfo, stColor);
                                    wkFavoriteInfo.commentShadow = isShadow;
                                    wkFavoriteInfo.favoriteId = stFavoriteId;
                                    wkFavoriteInfo.isLoad = true;
                                    break;

                                default:
                                    wkFavoriteInfo = null;
                                    break;
                            }

                            // In 1.0 files the single comment source sits as attributes on the
                            // bookmark element itself. For an unrecognised bookmark type the count
                            // is still parsed but nothing is attached.
                            if (file_version_1.Equals(stVersion))
                            {
                                stCommentUrl = reader.GetAttribute("commenturl");
                                stData = reader.GetAttribute("commentcount");
                                try
                                {
                                    commentCount = int.Parse(stData);
                                }
                                catch (Exception)
                                {
                                    // A missing or non-numeric count becomes 1000. For example,
                                    // commentcount="abc" yields a count of 1000.
                                    commentCount = 1000;
                                }

                                if (wkFavoriteInfo != null)
                                {
                                    commentUrlInfo = new CommentUrlInfo();
                                    commentUrlInfo.commentUrl = stCommentUrl;
                                    commentUrlInfo.commentCount = commentCount;
                                    wkFavoriteInfo.portalList.Add(commentUrlInfo);
                                }
                            }

                            // registerDate is optional. If present it must match the exact
                            // invariant pattern FileSave writes, such as 2000-01-02 03:04:05, or
                            // the load fails with Code004.
                            stData = reader.GetAttribute("registerDate");
                            if (stData != null
                                && stData.Length > 0 && wkFavoriteInfo != null) {

                                try
                                {
                                    wkFavoriteInfo.registerDate = DateTime.ParseExact(stData, "yyyy-MM-dd HH:mm:ss"
                                        , DateTimeFormatInfo.InvariantInfo, DateTimeStyles.None);
                                }
                                catch
                                {
                                    throw new Exception("お気に入りファイルのフォーマットが不正です。(Code004)");
                                }
                            }

                            // The bookmark joins the current list, which is the innermost open
                            // folder or the root, and takes that folder as its parent.
                            if (wkFavoriteInfo != null)
                            {
                                targetList.Add(wkFavoriteInfo);
                                if (parentList.Count >= 1)
                                {
                                    FavoriteInfo parentInfo = parentList[parentList.Count - 1];
                                    wkFavoriteInfo.parent = parentInfo;
                                }
                            }
                        }
                        else if (reader.LocalName.Equals("comment"))
                        {
                            // Comment elements belong to version 2.0 and later and must follow a
                            // bookmark or folder that was created. They are appended to
                            // wkFavoriteInfo's portalList in file order.
                            if (file_version_1.Equals(stVersion))
                            {
                                throw new Exception("お気に入りファイルのフォーマットが不正です。(Code011)");
                            }
                            if (wkFavoriteInfo == null)
                            {
                                throw new Exception("お気に入りファイルのフォーマットが不正です。(Code012)");
                            }

                            commentUrlInfo = new CommentUrlInfo();

                            stData = reader.GetAttribute("commentcount");
                            try
                            {
                                commentCount = int.Parse(stData);
                            }
                            catch (Exception)
                            {
                                commentCount = 1000;
                            }
                            commentUrlInfo.commentCount = commentCount;

                            // A missing or blank type is read as a plain URL source, so older
                            // comment elements without a type still load.
                            stData = reader.GetAttribute("type");
                            if (stData != null
                                && stData.Trim().Length > 0)
                            {
                                if ("url".Equals(stData))
                                {
                                    commentUrlInfo.commentMediaType = CommentMediaType.commentUrl;
                                    stCommentUrl = reader.GetAttribute("commenturl");
                                    commentUrlInfo.commentUrl = stCommentUrl;
                                }
                                else if ("realive".Equals(stData))
                                {
                                    commentUrlInfo.commentMediaType = CommentMediaType.realiveHistory;
                                    realiveHistory = new RealiveHistory();
                                    realiveHistory.historyType = RealiveHistoryType.player;
                                    commentUrlInfo.realiveHistory = realiveHistory;
                                    // Every live-history source must name its historyid, else
                                    // Code021. The history object created here also becomes the
                                    // current one for the realivehistory, live, filelist and
                                    // NGList elements that follow.
                                    stData = reader.GetAttribute("historyid");
                                    if (stData == null
                                        || stData.Trim().Length == 0)
                                    {
                                        throw new Exception("お気に入りファイルのフォーマットが不正です。(Code021)");
                                    }
                                    realiveHistory.historyId = stData;
                                }
                                else if ("localfile".Equals(stData))
                                {
                                    commentUrlInfo.commentMediaType = CommentMediaType.localFile;
                                    stData = reader.GetAttribute("filetype");
                                    if ("nico".Equals(stData))
                                    {
                                        commentUrlInfo.commentFileType = CommentFileType.nico;
                                    }
                                    else if ("himawari".Equals(stData))
                                    {
                                        commentUrlInfo.commentFileType = CommentFileType.himawari;
                                    }
                                    else if ("momo".Equals(stData))
                                    {
                                        commentUrlInfo.commentFileType = CommentFileType.momo;
                                    }
                                    else if ("nosub".Equals(stData))
                                    {
                                        commentUrlInfo.commentFileType = CommentFileType.nosub;
                                    }
                                    else
                                    {
                                        throw new Exception("お気に入りファイルのフォーマットが不正です。(Code031)");
                                    }

                                    stData = reader.GetAttribute("filepath");
                                    if (stData == null
                                        || stData.Trim().Length == 0)
                                    {
                                        throw new Exception("お気に入りファイルのフォーマットが不正です。(Code032)");
                                    }
                                    commentUrlInfo.commentFilePath = stData;
                                }
                                else {
                                    throw new Exception("お気に入りファイルのフォーマットが不正です。(Code033)");
                                }
                            }
                            else
                            {
                                commentUrlInfo.commentMediaType = CommentMediaType.commentUrl;
                                stCommentUrl = reader.GetAttribute("commenturl");
                                commentUrlInfo.commentUrl = stCommentUrl;
                            }

                            wkFavoriteInfo.portalList.Add(commentUrlInfo);

                            // postStart and postEnd must both be integers, and postEnd is required
                            // once postStart is given. For example, postStart="10" postEnd="20"
                            // sets the range to 10–20 and marks it active. A missing postStart
                            // leaves the range off.
                            stData = reader.GetAttribute("postStart");
                            if (stData != null
                                && stData.Trim().Length > 0)
                            {
                                try
                                {
                                    commentUrlInfo.isPostCommentRange = true;
                                    commentUrlInfo.postCommentRange.startTime = int.Parse(stData);
                                }
                                catch (Exception)
                                {
                                    throw new Exception("お気に入りファイルのフォーマットが不正です。(Code041)");
                                }
                                stData = reader.GetAttribute("postEnd");
                                if (stData == null 
                                    || stData.Trim().Length == 0)
                                {
                                    throw new Exception("お気に入りファイルのフォーマットが不正です。(Code042)");
                                }
                                try
                                {
                                    commentUrlInfo.postCommentRange.endTime = int.Parse(stData);
                                }
                                catch (Exception)
                                {
                                    throw new Exception("お気に入りファイルのフォーマットが不正です。(Code043)");
                                }
                            }
                        }
                        else if (reader.LocalName.Equals("commentshift"))
                        {
                            // A shift entry needs a current comment source. That source exists
                            // only between a comment start and its end tag, so commentshift must
                            // be nested inside comment.
                            if (file_version_1.Equals(stVersion))
                            {
                                throw new Exception("お気に入りファイルのフォーマットが不正です。(Code051)");
                            }
                            if (commentUrlInfo == null)
                            {
                                throw new Exception("お気に入りファイルのフォーマットが不正です。(Code052)");
                            }

                            CommentShiftInfo cInfo = new CommentShiftInfo();
                            stData = reader.GetAttribute("position");
                            try
                            {
                                cInfo.targetPosition = int.Parse(stData);
                            }
                            catch (Exception)
                            {
                                throw new Exception("お気に入りファイルのフォーマットが不正です。(Code053)");
                            }

                            stData = reader.GetAttribute("mode");
                            // Each mode reads only its own extra attribute: none needs nothing,
                            // prev and back need an integer shift, and set needs an integer
                            // viewpos. Any other mode fails with Code057.
                            if ("none".Equals(stData))
                            {
                                cInfo.mode = CommentShiftMode.noShift;
                            }
                            else if ("prev".Equals(stData))
                            {
                                cInfo.mode = CommentShiftMode.prevShift;
                                stData = reader.GetAttribute("shift");
                                try
                                {
                                    cInfo.shift = int.Parse(stData);
                                }
                                catch (Exception)
                                {
                                    throw new Exception("お気に入りファイルのフォーマットが不正です。(Code054)");
                                }
                            }
                            else if ("back".Equals(stData))
                            {
                                cInfo.mode = CommentShiftMode.backShift;
                                stData = reader.GetAttribute("shift");
                                try
                                {
                                    cInfo.shift = int.Parse(stData);
                                }
                                catch (Exception)
                                {
                                    throw new Exception("お気に入りファイルのフォーマットが不正です。(Code055)");
                                }
                            }
                            else if ("set".Equals(stData))
                            {
                                cInfo.mode = CommentShiftMode.setTime;
                                stData = reader.GetAttribute("viewpos");
                                try
                                {
                                    cInfo.viewPos = int.Parse(stData);
                                }
                                catch (Exception)
                                {
                                    throw new Exception("お気に入りファイルのフォーマットが不正です。(Code056)");
                                }
                            }
                            else {
                                throw new Exception("お気に入りファイルのフォーマットが不正です。(Code057)");
                            }

                            commentUrlInfo.commentShiftList.Add(cInfo);
                        }
                        else if (reader.LocalName.Equals("chapter"))
                        {
                            // Chapters append to trackList, which is only non-null from the start
                            // of a DVD bookmark until its end tag. A chapter anywhere else throws
                            // and ends the load through the general catch.
                            stChapterName = reader.GetAttribute("name");
                            stUrl = reader.GetAttribute("url");
                            stTarget = reader.GetAttribute("target");
                            if (stTarget == "yes")
                            {
                                isTarget = true;
                            }
                            else
                            {
                                isTarget = false;
                            }

                            track = new TrackInfo();
                            track.TrackName = stChapterName;
                            track.SourceURL = stUrl;
                            track.commentTarget = isTarget;
                            trackList.Add(track);
                        }
                        else if (reader.LocalName.Equals("realivehistory"))
                        {
                            // Needs the current comment's history. The new info object is linked
                            // to the history at once so that filelist can read its live medium
                            // later.
                            if (realiveHistory == null)
                            {
                                throw new Exception("お気に入りファイルのフォーマットが不正です。(Code061)");
                            }
                            realiveInfo = new RealiveInfo();
                            stData = reader.GetAttribute("id");
                            realiveInfo.Id = stData;
                            stData = reader.GetAttribute("name");
                            realiveInfo.RealiveName = stData;
                            string stRealiveType = reader.GetAttribute("type");
                            // A missing type means normal, and tcnote additionally requires
                            // tcnoteid. Any other type value fails with Code063.
                            if (stRealiveType != null)
                            {
                                if ("normal".Equals(stRealiveType))
                                {
                                    realiveInfo.realiveType = RealiveType.normal;
                                }
                                else if ("tcnote".Equals(stRealiveType))
                                {
                                    realiveInfo.realiveType = RealiveType.tcnote;
                                }
                                else
                                {
                                    throw new Exception("お気に入りファイルのフォーマットが不正です。(Code063)");
                                }
                            }
                            else
                            {
                                realiveInfo.realiveType = RealiveType.normal;
                            }
                            if (realiveInfo.realiveType == RealiveType.tcnote)
                            {
                                stData = reader.GetAttribute("tcnoteid");
                                if (stData == null)
                                {
                                    throw new Exception("お気に入りファイルのフォーマットが不正です。(Code064)");
                                }
                                realiveInfo.tcNoteId = stData;
                            }

                            realiveHistory.realiveInfo = realiveInfo;
                        }
                        else if (reader.LocalName.Equals("realive"))
                        {
                            // Needs an open realivehistory. setdate and isEndDate are optional
                            // booleans, while date is required: a missing or unparsable date fails
                            // with Code073.
                            if (realiveInfo == null)
                            {
                                throw new Exception("お気に入りファイルのフォーマットが不正です。(Code071)");
                            }
                            stData = reader.GetAttribute("setdate");
                            if (stData != null)
                            {
                                try
                                {
                                    realiveInfo.appInfo.liveDateFlag = bool.Parse(stData);
                                }
                                catch (Exception)
                                {
                                    throw new Exception("お気に入りファイルのフォーマットが不正です。(Code072)");
                                }
                            }
                            stData = reader.GetAttribute("date");
                            try
                            {
                                realiveInfo.appInfo.liveDate = DateTime.Parse(stData);
                            }
                            catch (Exception)
                            {
                                throw new Exception("お気に入りファイルのフォーマットが不正です。(Code073)");
                            }
                            string wkIsEndDate = reader.GetAttribute("isEndDate");
                            if (wkIsEndDate != null)
                            {
                                try
                                {
                                    realiveInfo.appInfo.isEndDate = bool.Parse(wkIsEndDate);
                                }
                                catch (Exception)
                                {
                                    throw new Exception("お気に入りファイルのフォーマットが不正です。(Code074)");
                                }
                            }
                            else
                            {
                                realiveInfo.appInfo.isEndDate = false;
                            }
                            // endDate is read, and then required, only when isEndDate parsed as
                            // true.
                            if (realiveInfo.appInfo.isEndDate)
                            {
                                stData = reader.GetAttribute("endDate");
                                try
                                {
                                    realiveInfo.appInfo.endDate = DateTime.Parse(stData);
                                }
                                catch (Exception)
                                {
                                    throw new Exception("お気に入りファイルのフォーマットが不正です。(Code075)");
                                }
                            }
                        }
                        else if (reader.LocalName.Equals("livemedia"))
                        {
                            // Picks the medium from type and opens the window in which exactly one
                            // of the live2ch, twitter or niconico child elements is accepted. The
                            // window closes at the livemedia end tag.
                            if (realiveInfo == null)
                            {
                                throw new Exception("お気に入りファイルのフォーマットが不正です。(Code081)");
                            }
                            stData = reader.GetAttribute("type");
                            if ("2ch".Equals(stData))
                            {
                                realiveInfo.liveMedia.media = LiveMediaEnum.live2ch;
                            }
                            else if ("twitter".Equals(stData))
                            {
                                realiveInfo.liveMedia.media = LiveMediaEnum.twitter;
                            }
                            else if ("nicojk".Equals(stData))
                            {
                                realiveInfo.liveMedia.media = LiveMediaEnum.liveNico;
                            }
                            else
                            {
                                throw new Exception("お気に入りファイルのフォーマットが不正です。(Code082)");
                            }
                            isReadyLiveMedia = true;
                        }
                        else if (reader.LocalName.Equals("live2ch"))
                        {
                            if (realiveInfo == null)
                            {
                                throw new Exception("お気に入りファイルのフォーマットが不正です。(Code091)");
                            }
                            if (!isReadyLiveMedia)
                            {
                                throw new Exception("お気に入りファイルのフォーマットが不正です。(Code092)");
                            }
                            stData = reader.GetAttribute("regexp");
                            try
                            {
                                realiveInfo.liveMedia.useRegExp = bool.Parse(stData);
                            }
                            catch (Exception)
                            {
                                throw new Exception("お気に入りファイルのフォーマットが不正です。(Code093)");
                            }
                            stData = reader.GetAttribute("threadname");
                            realiveInfo.liveMedia.thread = stData;
                            string wkBoardName = reader.GetAttribute("boardname");
                            string wkBoardUrl = reader.GetAttribute("boardurl");
                            // The board is always rebuilt with Board2chType.net, whatever board
                            // produced the saved URL.
                            realiveInfo.liveMedia.boardInfo = new Board2chInfo(wkBoardName, wkBoardUrl, Board2chType.net);
                        }
                        else if (reader.LocalName.Equals("twitter"))
                        {
                            if (realiveInfo == null)
                            {
                                throw new Exception("お気に入りファイルのフォーマットが不正です。(Code101)");
                            }
                            if (!isReadyLiveMedia)
                            {
                                throw new Exception("お気に入りファイルのフォーマットが不正です。(Code102)");
                            }
                            stData = reader.GetAttribute("hash");
                            realiveInfo.liveMedia.HashTag = stData;
                        }
                        else if (reader.LocalName.Equals("niconico"))
                        {
                            if (realiveInfo == null)
                            {
                                throw new Exception("お気に入りファイルのフォーマットが不正です。(Code111)");
                            }
                            if (!isReadyLiveMedia)
                            {
                                throw new Exception("お気に入りファイルのフォーマットが不正です。(Code112)");
                            }
                            stData = reader.GetAttribute("type");
                            // The channel object's class follows the type attribute. channelId and
                            // no must be integers, while name and videoId are taken as given,
                            // including null.
                            NicoChannelListInfo chInfo = null;
                            if ("tv".Equals(stData))
                            {
                                chInfo = new NicoChannelListInfo();
                            }
                            else if ("radio".Equals(stData))
                            {
                                chInfo = new NicoRadioChannelListInfo();
                            }
                            else if ("bs".Equals(stData))
                            {
                                chInfo = new NicoBsChannelListInfo();
                            }
                            else
                            {
                                throw new Exception("お気に入りファイルのフォーマットが不正です。(Code113)");
                            }
                            stData = reader.GetAttribute("id");
                            try
                            {
                                chInfo.channelId = int.Parse(stData);
                            }
                            catch (Exception)
                            {
                                throw new Exception("お気に入りファイルのフォーマットが不正です。(Code114)");
                            }
                            stData = reader.GetAttribute("no");
                            try
                            {
                                chInfo.no = int.Parse(stData);
                            }
                            catch (Exception)
                            {
                                throw new Exception("お気に入りファイルのフォーマットが不正です。(Code115)");
                            }
                            stData = reader.GetAttribute("name");
                            chInfo.channelName = stData;
                            stData = reader.GetAttribute("videoId");
                            chInfo.videoId = stData;
                            // radikoId is read only when the created channel object reports the
                            // radio type, and the cast matches the class made in the radio branch
                            // above.
                            if (chInfo.channelType == NicoChannelType.radio)
                            {
                                stData = reader.GetAttribute("radikoId");
                                ((NicoRadioChannelListInfo)chInfo).radikoId = stData;
                            }

                            realiveInfo.liveMedia.channelListInfo = chInfo;
                        }
                        else if (reader.LocalName.Equals("live"))
                        {
                            // Both live dates are required and parsed with DateTime.Parse, failing
                            // with Code122 or Code123.
                            if (realiveHistory == null)
                            {
                                throw new Exception("お気に入りファイルのフォーマットが不正です。(Code121)");
                            }
                            stData = reader.GetAttribute("start");
                            try
                            {
                                realiveHistory.startDate = DateTime.Parse(stData);
                            }
                            catch (Exception)
                            {
                                throw new Exception("お気に入りファイルのフォーマットが不正です。(Code122)");
                            }
                            stData = reader.GetAttribute("end");
                            try
                            {
                                realiveHistory.endDate = DateTime.Parse(stData);
                            }
                            catch (Exception)
                            {
                                throw new Exception("お気に入りファイルのフォーマットが不正です。(Code123)");
                            }
                        }
                        else if (reader.LocalName.Equals("filelist"))
                        {
                            // The file type is checked against the live medium, so a
                            // realivehistory element must come before filelist in the same
                            // comment. Blank means the default: dat for 2ch, xml for Twitter and
                            // Niconico. Twitter also accepts json, and any other value fails with
                            // Code132 to Code134.
                            if (realiveHistory == null)
                            {
                                throw new Exception("お気に入りファイルのフォーマットが不正です。(Code131)");
                            }
                            isStartedFileList = true;
                            deleteFileOffset = 0;
                            stData = reader.GetAttribute("filetype");
                            if (realiveHistory.realiveInfo.liveMedia.media == LiveMediaEnum.live2ch)
                            {
                                if (stData == null
                                    || stData.Trim().Length == 0)
                                {
                                    stData = "dat";
                                }
                                else
                                {
                                    if (!"dat".Equals(stData))
                                    {
                                        throw new Exception("お気に入りファイルのフォーマットが不正です。(Code132)");
                                    }
                                }
                                realiveHistory.fileType = stData;
                            }
                            else if (realiveHistory.realiveInfo.liveMedia.media == LiveMediaEnum.twitter)
                            {
                                if (stData == null
                                    || stData.Trim().Length == 0)
                                {
                                    stData = "xml";
                                }
                                else
                                {
                                    if (!"xml".Equals(stData) && !"json".Equals(stData))
                                    {
                                        throw new Exception("お気に入りファイルのフォーマットが不正です。(Code133)");
                                    }
                                }
                                realiveHistory.fileType = stData;
                            }
                            else if (realiveHistory.realiveInfo.liveMedia.media == LiveMediaEnum.liveNico)
                            {
                                if (stData == null
                                    || stData.Trim().Length == 0)
                                {
                                    stData = "xml";
                                }
                                else
                                {
                                    if (!"xml".Equals(stData))
                                    {
                                        throw new Exception("お気に入りファイルのフォーマットが不正です。(Code134)");
                                    }
                                }
                                realiveHistory.fileType = stData;
                            }
                        }
                        else if (reader.LocalName.Equals("file"))
                        {
                            // Each file entry must sit inside an open filelist with a non-blank
                            // index and name. A non-numeric index fails with Code145.
                            if (realiveHistory == null)
                            {
                                throw new Exception("お気に入りファイルのフォーマットが不正です。(Code141)");
                            }
                            if (!isStartedFileList)
                            {
                                throw new Exception("お気に入りファイルのフォーマットが不正です。(Code142)");
                            }
                            stData = reader.GetAttribute("index");
                            if (stData == null
                                || stData.Trim().Length == 0)
                            {
                                throw new Exception("お気に入りファイルのフォーマットが不正です。(Code143)");
                            }
                            string stFile = reader.GetAttribute("name");
                            if (stFile == null
                                || stFile.Trim().Length == 0)
                            {
                                throw new Exception("お気に入りファイルのフォーマットが不正です。(Code144)");
                            }
                            try
                            {
                                int index = int.Parse(stData);
                                // Duplicates and files no longer on disk are skipped and counted
                                // in deleteFileOffset. For example, A(1), A(2), B(3) with both
                                // files present: A is added, the second A raises the offset to 1,
                                // and for B the test 1 − 1 > 3 fails, so B is appended, giving [A,
                                // B].
                                if (realiveHistory.fileList.Contains(stFile))
                                {
                                    deleteFileOffset++;
                                }
                                else if (File.Exists(stFile))
                                {
                                    // An existing file is inserted at its saved index only when
                                    // the list, less the skipped count, already extends past that
                                    // index. Otherwise it is appended. Entries read in their
                                    // written order 1, 2, 3 are therefore always appended.
                                    if (realiveHistory.fileList.Count - deleteFileOffset > index)
                                    {
                                        realiveHistory.fileList.Insert(index, stFile);
                                    }
                                    else
                                    {
                                        realiveHistory.fileList.Add(stFile);
                                    }
                                    index -= deleteFileOffset;
                                }
                                else
                                {
                                    deleteFileOffset++;
                                }
                            }
                            catch (Exception)
                            {
                                throw new Exception("お気に入りファイルのフォーマットが不正です。(Code145)");
                            }
                        }
                        else if (reader.LocalName.Equals("NGList"))
                        {
                            if (realiveHistory == null)
                            {
                                throw new Exception("お気に入りファイルのフォーマットが不正です。(Code151)");
                            }
                            isStartedNGList = true;
                            // A fresh list replaces any earlier one, so only entries from this
                            // NGList element are kept.
                            realiveHistory.ngList = new List<NGInfo>();
                        }
                        else if (reader.LocalName.Equals("NGInfo"))
                        {
                            // Each NG entry needs an open NGList, a type of id or comment,
                            // non-blank text and a boolean regexp. A missing regexp fails
                            // bool.Parse and is reported as Code164.
                            if (!isStartedNGList)
                            {
                                throw new Exception("お気に入りファイルのフォーマットが不正です。(Code161)");
                            }
                            NGInfo ngInfo = new NGInfo();
                            string ngType = reader.GetAttribute("type");
                            if ("id".Equals(ngType))
                            {
                                ngInfo.ngType = NGInfoType.id;
                            }
                            else if ("comment".Equals(ngType))
                            {
                                ngInfo.ngType = NGInfoType.comment;
                            }
                            else
                            {
                                throw new Exception("お気に入りファイルのフォーマットが不正です。(Code162)");
                            }
                            ngInfo.text = reader.GetAttribute("text");
                            if (ngInfo.text == null
                                || ngInfo.text.Trim().Length == 0)
                            {
                                throw new Exception("お気に入りファイルのフォーマットが不正です。(Code163)");
                            }
                            ngType = reader.GetAttribute("regexp");
                            try
                            {
                                ngInfo.isRegExp = bool.Parse(ngType);
                            }
                            catch (Exception)
                            {
                                throw new Exception("お気に入りファイルのフォーマットが不正です。(Code164)");
                            }
                            realiveHistory.ngList.Add(ngInfo);
                        }

                        // An empty element such as <folder name="x"/> produces no EndElement node.
                        // The closing work for it is therefore done here, right after its start
                        // handling.
                        if (reader.IsEmptyElement)
                        {
                            if (reader.LocalName.Equals("comment"))
                            {
                                commentUrlInfo = null;
                                realiveHistory = null;
                            }
                            else if (reader.LocalName.Equals("folder"))
                            {
                                // Pops the folder's list and falls back to the enclosing list,
                                // then pops the folder from the parent stack. This is the same
                                // work as the EndElement branch below.
                                tragetListList.Remove(targetList);
                                if (tragetListList.Count > 0)
                                {
                                    targetList = tragetListList[tragetListList.Count - 1];
                                }
                                parentList.RemoveAt(parentList.Count - 1);
                            }
                            else if (reader.LocalName.Equals("filelist"))
                            {
                                isStartedFileList = false;
                            }
                            else if (reader.LocalName.Equals("NGList"))
                            {
                                isStartedNGList = false;
                            }
                        }
                    }
                    else if (reader.NodeType == XmlNodeType.EndElement)
                    {
                        if (reader.LocalName.Equals("bookmark"))
                        {
                            // Ending a bookmark drops the DVD track list, so chapters after this
                            // point are not attached to it.
                            trackList = null;
                        }
                        else if (reader.LocalName.Equals("folder"))
                        {
                            // Pops by reference the list opened by the matching folder start. The
                            // list under it, the enclosing folder's or the root, becomes current
                            // again.
                            tragetListList.Remove(targetList);
                            if (tragetListList.Count > 0)
                            {
                                targetList = tragetListList[tragetListList.Count - 1];
                            }
                            parentList.RemoveAt(parentList.Count - 1);
                        }
                        else if (reader.LocalName.Equals("comment"))
                        {
                            // Resetting both means a later commentshift, realivehistory, live,
                            // filelist or NGList outside a comment is rejected by its null check.
                            commentUrlInfo = null;
                            realiveHistory = null;
                        }
                        else if (reader.LocalName.Equals("realivehistory"))
                        {
                            // Re-links the finished info to its history and clears realiveInfo, so
                            // realive, livemedia and their children outside a realivehistory are
                            // rejected.
                            realiveHistory.realiveInfo = realiveInfo;
                            realiveInfo = null;
                        }
                        else if (reader.LocalName.Equals("livemedia"))
                        {
                            isReadyLiveMedia = false;
                        }
                        else if (reader.LocalName.Equals("filelist"))
                        {
                            isStartedFileList = false;
                        }
                        else if (reader.LocalName.Equals("NGList"))
                        {
                            isStartedNGList = false;
                        }
                    }
                }
            }
            catch (System.IO.FileNotFoundException)
            {
                // ファイルが存在しないのはエラーじゃない
            }
            catch (System.IO.DirectoryNotFoundException)
            {
                // ディレクトリが存在しないのはエラーじゃない
            }
            catch (Exception ex)
            {
                // Every other exception, including the coded format errors, becomes error 12 with
                // its message appended. The method returns normally, and itemlist keeps what was
                // read before the failure.
                errorInfo.setErrorInfo(12,
                                    "お気に入りファイルの読み込みでエラーが発生しました。（原因："
                                 + ex.Message
                                 + ")"
                                    );
            }
            finally {
                // The reader is closed on every path, including the silently ignored missing-file
                // cases.
                if (reader != null)
                {
                    reader.Close();
                }
            }
        }

        /// <summary>
        /// Returns true when the name is already taken by a root item, which is the opposite
        /// polarity to checkName. Favorites are matched by favoriteName and folders by folderName,
        /// and items inside folders are not searched.
        /// </summary>
        public Boolean isNameCheck(string fileName)
        {
            if (this.itemlist == null)
            {
                return false;
            }
            foreach (FavoriteInfo info in this.itemlist)
            {
                if (info.favoriteType == FavoriteType.favorite)
                {
                    if (info.favoriteName.Equals(fileName))
                    {
                        return true;
                    }
                }
                else if (info.favoriteType == FavoriteType.folder)
                {
                    if (info.folderName.Equals(fileName))
                    {
                        return true;
                    }
                }

            }
            return false;
        }
        /// <summary>
        /// Same check, but one item is skipped by reference. Renaming an item to its own current
        /// name therefore does not count as a clash with itself.
        /// </summary>
        public Boolean isNameCheck(string fileName, FavoriteInfo nonTargetInfo)
        {
            if (this.itemlist == null)
            {
                return false;
            }
            foreach (FavoriteInfo info in this.itemlist)
            {
                if (info != nonTargetInfo)
                {
                    if (info.favoriteType == FavoriteType.favorite)
                    {
                        if (info.favoriteName.Equals(fileName))
                        {
                            return true;
                        }
                    }
                    else if (info.favoriteType == FavoriteType.folder)
                    {
                        if (info.folderName.Equals(fileName))
                        {
                            return true;
                        }
                    }
                }

            }
            return false;
        }

        /// <summary>
        /// Appends a new empty folder at root level without the duplicate-name check that add
        /// performs, and returns it so the caller can fill it and build its menu entry.
        /// </summary>
        public FavoriteInfo addFolder(string folderName)
        {
            FavoriteInfo folderInfo = new FavoriteInfo(this, folderName);

            this.itemlist.Add(folderInfo);
            return folderInfo;
        }

        /// <summary>
        /// True only when this exact object is a root item. An item nested in a folder returns
        /// false.
        /// </summary>
        public bool isChild(FavoriteInfo favoriteInfo)
        {
            foreach (FavoriteInfo info in this.itemlist)
            {
                if (favoriteInfo == info)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Appends without any name or id check. The caller is expected to have used isNameCheck or
        /// checkName first when uniqueness matters.
        /// </summary>
        public FavoriteInfo addFavorite(FavoriteInfo favorInfo)
        {
            this.itemlist.Add(favorInfo);
            return favorInfo;
        }

        public int indexOf(FavoriteInfo favoriteInfo)
        {
            return this.itemlist.IndexOf(favoriteInfo);
        }

        /// <summary>
        /// Moves favoriteInfo into targetInfo's slot. Because the target index is taken before
        /// removal, moving an item onto its upper neighbour swaps them: with [A, B, C], upItem(C,
        /// B) finds index 1, removes C and inserts it at 1, giving [A, C, B]. An item already at
        /// index 0 stays put.
        /// </summary>
        public void upItem(FavoriteInfo favoriteInfo, FavoriteInfo targetInfo)
        {
            int srcIndex = this.itemlist.IndexOf(favoriteInfo);
            if (srcIndex == 0)
            {
                return;
            }
            int trgtIndex = this.itemlist.IndexOf(targetInfo);
            this.itemlist.Remove(favoriteInfo);
            this.itemlist.Insert(trgtIndex, favoriteInfo);

            if (this.topMenuItem != null
             && favoriteInfo.menuItem != null)
            {
                // The menu is reordered the same way, using the target's position among the
                // drop-down items. srcIndex is reused to hold that menu index.
                srcIndex = this.topMenuItem.DropDownItems.IndexOf(targetInfo.menuItem);
                this.topMenuItem.DropDownItems.Remove(favoriteInfo.menuItem);
                this.topMenuItem.DropDownItems.Insert(srcIndex, favoriteInfo.menuItem);
            }

        }
        /// <summary>
        /// Mirror of upItem for moving down. With [A, B, C], downItem(A, B) takes index 1 for B,
        /// removes A so that B shifts to 0, and inserts A at 1, giving [B, A, C]. The last item
        /// stays put.
        /// </summary>
        public void downItem(FavoriteInfo favoriteInfo, FavoriteInfo targetInfo)
        {
            int srcIndex = this.itemlist.IndexOf(favoriteInfo);
            if (srcIndex == this.itemlist.Count - 1)
            {
                return;
            }
            int trgtIndex = this.itemlist.IndexOf(targetInfo);
            this.itemlist.Remove(favoriteInfo);
            this.itemlist.Insert(trgtIndex, favoriteInfo);

            if (this.topMenuItem != null
             && favoriteInfo.menuItem != null)
            {
                srcIndex = this.topMenuItem.DropDownItems.IndexOf(targetInfo.menuItem);
                this.topMenuItem.DropDownItems.Remove(favoriteInfo.menuItem);
                this.topMenuItem.DropDownItems.Insert(srcIndex, favoriteInfo.menuItem);
            }

        }
        /// <summary>
        /// Draws ids from IdUtils until one is not used anywhere in the tree, including inside
        /// folders. The loop keeps drawing for as long as each candidate is already taken.
        /// </summary>
        public string makeFavoriteId()
        {
            Boolean isCheck = true;
            string favoriteId = null;
            do
            {
                favoriteId = IdUtils.makeFavoriteId();
                isCheck = isFavoriteIdCheck(favoriteId);
            } while (isCheck);
            return favoriteId;
        }

        /// <summary>
        /// Returns true when the id is already used by a favorite anywhere in the tree. Folders are
        /// searched through the two-argument overload and are not matched themselves.
        /// </summary>
        public Boolean isFavoriteIdCheck(string favoriteId)
        {
            if (this.itemlist == null)
            {
                return false;
            }
            foreach (FavoriteInfo info in this.itemlist)
            {
                if (info.favoriteType == FavoriteType.favorite)
                {
                    if (info.favoriteId.Equals(favoriteId))
                    {
                        return true;
                    }
                }
                else if (info.favoriteType == FavoriteType.folder)
                {
                    if (isFavoriteIdCheck(favoriteId, info))
                    {
                        return true;
                    }
                }

            }
            return false;
        }

        /// <summary>
        /// Recursive step: checks the folder's favorites and descends into each subfolder in
        /// favorList order, stopping at the first match.
        /// </summary>
        public bool isFavoriteIdCheck(string favoriteId, FavoriteInfo parentInfo)
        {
            if (parentInfo.favorList == null)
            {
                return false;
            }
            foreach (FavoriteInfo info in parentInfo.favorList)
            {
                if (info.favoriteType == FavoriteType.favorite)
                {
                    if (info.favoriteId.Equals(favoriteId))
                    {
                        return true;
                    }
                }
                else if (info.favoriteType == FavoriteType.folder)
                {
                    if (isFavoriteIdCheck(favoriteId, info))
                    {
                        return true;
                    }
                }

            }
            return false;
        }

        /// <summary>
        /// Depth-first search in list order that returns the first favorite with this id, or null.
        /// A folder's subtree is fully searched before the next root item.
        /// </summary>
        public FavoriteInfo getFavoriteInfo(string favoriteId)
        {
            FavoriteInfo rtnInfo = null;
            if (this.itemlist == null)
            {
                return null;
            }
            foreach (FavoriteInfo info in this.itemlist)
            {
                if (info.favoriteType == FavoriteType.favorite)
                {
                    if (info.favoriteId.Equals(favoriteId))
                    {
                        rtnInfo = info;
                        break;
                    }
                }
                else if (info.favoriteType == FavoriteType.folder)
                {
                    rtnInfo = getFavoriteInfo(favoriteId, info);
                    if (rtnInfo != null)
                    {
                        break;
                    }
                }

            }
            return rtnInfo;
        }

        /// <summary>
        /// Recursive step for one folder. A match found in a subfolder ends the scan of this folder
        /// immediately.
        /// </summary>
        public FavoriteInfo getFavoriteInfo(string favoriteId, FavoriteInfo parentInfo)
        {
            FavoriteInfo rtnInfo = null;
            if (parentInfo.favorList == null)
            {
                return null;
            }
            foreach (FavoriteInfo info in parentInfo.favorList)
            {
                if (info.favoriteType == FavoriteType.favorite)
                {
                    if (info.favoriteId.Equals(favoriteId))
                    {
                        rtnInfo = info;
                        break;
                    }
                }
                else if (info.favoriteType == FavoriteType.folder)
                {
                    rtnInfo = getFavoriteInfo(favoriteId, info);
                    if (rtnInfo != null)
                    {
                        break;
                    }
                }

            }

            return rtnInfo;
        }


        /// <summary>
        /// Asks every other root item whether it uses the history id, by calling that item's own
        /// isRealiveUsed with the excluded item. The item itself is skipped, and the scan stops at
        /// the first item that reports use.
        /// </summary>
        public Boolean isRealiveUsed(FavoriteInfo favoriteInfo, string historyId)
        {
            bool isUsed = false;
            foreach (FavoriteInfo favInfo in this.itemlist)
            {
                if (favInfo != favoriteInfo)
                {
                    isUsed = favInfo.isRealiveUsed(favoriteInfo, historyId);
                    if (isUsed)
                    {
                        break;
                    }
                }
            }
            return isUsed;
        }
    }
}
