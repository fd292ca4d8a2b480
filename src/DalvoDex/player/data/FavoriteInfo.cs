/*
 * Keeps a tree of bookmarks in which each node is either a folder, whose children sit in
 * favorList, or a favorite, whose settings live in its own XML file. A favorite's settings cover a
 * media source, comment sources, NG filters, window and graph layout. Folder methods add, cut,
 * remove and reorder children, and mirror each change into the parent's ToolStripMenuItem
 * drop-down when both menu items exist. loadFromFile reads the XML in one forward pass, using
 * block flags and "current object" locals so that child elements attach to the right parent.
 * FileSave and saveCommentUrlInfo write the same element layout back, and saveToFile names the
 * file after favoriteId. loadFolder and saveFolder apply load and save to a whole subtree.
 */
using System;
using System.Globalization;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Xml;
using System.IO;
using System.Windows.Forms;

using DalvoDex.player.core;
using DalvoDex.overlay.data;

namespace DalvoDex.player.data
{
    /// <summary>
    /// Binary serialization stores the property backing fields but skips favoriteList, menuItem and
    /// oldMenuItem, which are marked NonSerialized; a deserialized instance has those three set to
    /// null.
    /// </summary>
    [Serializable]
    public class FavoriteInfo
    {
        /// <summary>
        /// Version numbers as decimals for comparison: loadFromFile rejects any Bookmark version
        /// below dec_version_6_0, and the folder constructor stamps new folders with dec_version.
        /// </summary>
        private static decimal dec_version_6_0 = 6.0M;
        private static decimal dec_version_6_1 = 6.1M;
        /// <summary>
        /// Current version, 6.1; it matches file_version, the string FileSave writes into the
        /// Bookmark element.
        /// </summary>
        private static decimal dec_version = dec_version_6_1;

        /// <summary>
        /// Numeric codes for the Media element's type attribute; loadFromFile reads an unparsable
        /// or missing type as media_movie (0).
        /// </summary>
        public const int media_movie = 0;
        public const int media_dvd = 1;


        /// <summary>
        /// Values of the Comment element's type attribute. A Comment with no type is read as
        /// comment_url, and comment_url also serves as the attribute name that holds a DVD
        /// chapter's source URL.
        /// </summary>
        public const string comment_url = "url";
        public const string comment_realive = "realive";
        public const string comment_localFile = "localfile";

        /// <summary>
        /// filetype values for a localfile comment source; loadFromFile rejects any other value
        /// with Code031, and saveCommentUrlInfo maps CommentFileType back to these strings.
        /// </summary>
        public const string filetype_nico = "nico";
        public const string filetype_himawari = "himawari";
        public const string filetype_momo      = "momo";
        public const string filetype_nosub = "nosub";

        private const string file_version_6_0 = "6.0";
        private const string file_version_6_1 = "6.1";
        /// <summary>
        /// Written as the Bookmark version attribute on every save, so a file that was read as 6.0
        /// is rewritten as 6.1.
        /// </summary>
        private const string file_version = file_version_6_1;

        /// <summary>
        /// The owning FavoriteList. clone uses it to get a fresh favoriteId, and addFolder and
        /// clone hand it on to new nodes. The two single-argument-pair constructors that take ids
        /// and file names leave it null.
        /// </summary>
        [NonSerialized]
        private FavoriteList favoriteList;
        /// <summary>
        /// The menu entry that stands for this node. remove, upItem and downItem edit the parent's
        /// menuItem.DropDownItems using the child's menuItem.
        /// </summary>
        [NonSerialized]
        public ToolStripMenuItem menuItem;
        /// <summary>
        /// A child's previous menu entry. cut removes it from the parent's drop-down and then sets
        /// it to null.
        /// </summary>
        [NonSerialized]
        public ToolStripMenuItem oldMenuItem;

        /// <summary>
        /// Null for favorites built from a file name until loadFromFile reads a movie or DVD Media
        /// element; clone and FileSave dereference it without a check.
        /// </summary>
        public PlayMediaInfo playMediaInfo { get; set; }
        public PlayerInfo playerInfo { get; set; }
        /// <summary>
        /// Display name of a favorite; folders use folderName instead, and ToString and isNameCheck
        /// pick whichever matches favoriteType.
        /// </summary>
        public string favoriteName { get; set; }
        public string favoriteFileName { get; set; }
        /// <summary>
        /// Set by saveToFile when the file name changes and an old file is deleted; saveFolder
        /// reads it and clears it again.
        /// </summary>
        public bool isFavoriteFileChange { get; set; }
        /// <summary>
        /// True after loadFromFile finishes without error, and set on clones. loadFolder only loads
        /// favorites whose isLoad is false.
        /// </summary>
        public bool isLoad { get; set; }
        public bool isLoadError { get; set; }
        public bool isPlaying { get; set; }
        public bool isModify { get; set; }
        /// <summary>
        /// True only from the file-name-only constructor. For such items loadFromFile skips the
        /// Bookmark id check and FileSave omits the id attribute.
        /// </summary>
        public bool isTmp { get; set; }
        public FavoriteType favoriteType { get; set; }
        public string folderName { get; set; }
        /// <summary>
        /// Only the folder constructor creates this list, so it stays null on favorites;
        /// isNameCheck guards against that null, but the other folder methods expect a folder.
        /// </summary>
        public List<FavoriteInfo> favorList { get; private set; }
        public bool isPenaltyOutUsed { get; set; }
        /// <summary>
        /// The comment sources of a favorite, one CommentUrlInfo per Comment element, kept in file
        /// order.
        /// </summary>
        public List<CommentUrlInfo> portalList { get; set; }

        public string commentColor { get; set; }
        public bool commentShadow { get; set; }
        public string favoriteId { get; set; }
        /// <summary>
        /// Stored in the file as the value from DateTimeUtils.getUnixTime(registerDate); FileSave
        /// writes it only when Ticks is above zero, so an unset DateTime is left out.
        /// </summary>
        public DateTime registerDate { get; set; }
        /// <summary>
        /// NG filters that apply to the favorite as a whole; NG filters that belong to a realive
        /// history are kept on the RealiveHistory instead.
        /// </summary>
        public NGCommentList ngList { get; set; }
        public GraphViewIniInfo graphViewIniInfo { get; set; }
        public GraphViewOption graphViewOption { get; set; }
        /// <summary>
        /// Set by add and addFolder; isParentFolder walks this chain upward, and the root has null.
        /// </summary>
        public FavoriteInfo parent { get; set; }
        /// <summary>
        /// Filled from the Bookmark version attribute on load, so it records the version of the
        /// file last read rather than the version FileSave writes.
        /// </summary>
        public decimal fileVersion { get; set; }

        //フォルダ
        public FavoriteInfo(FavoriteList favoriteList, string foldername)
        {
            // Folder nodes get a real favorList and no media, id or file; ngList stays null
            // because NG filters belong to favorites.
            this.favoriteList = favoriteList;

            this.folderName = foldername;

            favoriteType = FavoriteType.folder;

            favorList = new List<FavoriteInfo>();

            menuItem = null;

            portalList = new List<CommentUrlInfo>();
            ngList = null;
            isTmp = false;
            isFavoriteFileChange = false;
            isPenaltyOutUsed = false;

            // New folders carry the current version, 6.1.
            fileVersion = dec_version;
        }

        /// <summary>
        /// Builds a favorite that refers to an existing file but has no media yet; favorList stays
        /// null and isLoad is false until loadFromFile runs.
        /// </summary>
        public FavoriteInfo(FavoriteList favoriteList, string itemName, string favoriteFileName)
        {
            this.favoriteList = favoriteList;

            this.playMediaInfo = null;

            this.favoriteName = itemName;
            this.favoriteType = FavoriteType.favorite;
            this.commentColor = null;
            this.favoriteFileName = favoriteFileName;
            this.portalList = new List<CommentUrlInfo>();
            this.ngList = new NGCommentList();
            this.isPlaying = false;
            this.isLoad = false;
            this.isTmp = false;
            this.isFavoriteFileChange = false;
            this.isPenaltyOutUsed = false;
        }

        //各種追加時に使う
        public FavoriteInfo(FavoriteList favoriteList, string itemName, PlayMediaInfo mediaInfo, string commentColor)
        {
            this.favoriteList = favoriteList;
            // The caller's PlayMediaInfo is stored directly, not cloned; clone therefore clones
            // the media itself before calling this constructor.
            this.playMediaInfo = mediaInfo;

            this.favoriteName = itemName;
            this.favoriteType = FavoriteType.favorite;
            this.commentColor = commentColor;
            this.portalList = new List<CommentUrlInfo>();
            this.ngList = new NGCommentList();
            this.isPlaying = false;
            this.isLoad = false;
            this.isTmp = false;
            this.isFavoriteFileChange = false;
            this.isPenaltyOutUsed = false;
        }

        /**
         * 各種メニューから追加時に使われる
         */
        public FavoriteInfo(string favoriteId, string fileName)
        {
            this.favoriteId = favoriteId;
            this.favoriteFileName = fileName;
            this.favoriteType = FavoriteType.favorite;
            this.portalList = new List<CommentUrlInfo>();
            this.ngList = new NGCommentList();
            this.isPlaying = false;
            this.isTmp = false;
            this.isLoad = false;
            this.isFavoriteFileChange = false;
            this.isPenaltyOutUsed = false;
        }

        /**
         * お気に入りファイル読み込み時に使われる
         */
        public FavoriteInfo(string fileName)
        {
            this.favoriteId = null;
            this.favoriteFileName = fileName;
            this.favoriteType = FavoriteType.favorite;
            this.portalList = new List<CommentUrlInfo>();
            this.ngList = new NGCommentList();
            this.isPlaying = false;
            this.isTmp = true;
            this.isLoad = false;
            this.isFavoriteFileChange = false;
            this.isPenaltyOutUsed = false;
        }

        /// <summary>
        /// Copies track settings in place, entry by entry at the same index: element i of the
        /// argument is copied into playMediaInfo.trackList[i]. The loop count comes from the
        /// argument, so the media's list must hold at least as many tracks.
        /// </summary>
        public void TrackInfoCopy(List<TrackInfo> trackList)
        {
            TrackInfo tar, sour;
            for (int i = 0; i < trackList.Count; i++)
            {
                tar = this.playMediaInfo.trackList[i];
                sour = trackList[i];
                tar.copy(sour);
            }
        }

        /// <summary>
        /// Checks only direct children, with case-sensitive string Equals: for children "News"
        /// (favorite) and "Clips" (folder), "News" gives true, while "news" and a grandchild's name
        /// give false. On a favorite node, favorList is null and the result is false.
        /// </summary>
        public bool isNameCheck(string itemName)
        {
            if (favorList == null)
            {
                return false;
            }

            // A child's name is taken from favoriteName or from folderName according to its type,
            // because the other field is null for that kind of node.
            foreach (FavoriteInfo f in this.favorList)
            {
                if (f.favoriteType == FavoriteType.favorite)
                {
                    if (f.favoriteName.Equals(itemName))
                    {
                        return true;
                    }
                }
                else if (f.favoriteType == FavoriteType.folder)
                {
                    if (f.folderName.Equals(itemName))
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Same duplicate test, but the child nonTargetInfo is skipped by reference, so an item
        /// being renamed does not clash with its own current name.
        /// </summary>
        public bool isNameCheck(string itemName, FavoriteInfo nonTargetInfo)
        {
            if (favorList == null)
            {
                return false;
            }

            foreach (FavoriteInfo f in this.favorList)
            {
                if (f != nonTargetInfo)
                {
                    if (f.favoriteType == FavoriteType.favorite)
                    {
                        if (f.favoriteName.Equals(itemName))
                        {
                            return true;
                        }
                    }
                    else if (f.favoriteType == FavoriteType.folder)
                    {
                        if (f.folderName.Equals(itemName))
                        {
                            return true;
                        }
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Detaches a direct child and, for a favorite, deletes its XML file from disk. For a
        /// folder, it first empties the whole subtree recursively, so every descendant's file is
        /// deleted as well.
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
                    // The file is deleted only when a name is set and the file exists, so an item
                    // that was never saved is just unlinked.
                    if ( (favoriteInfo.favoriteFileName != null) &&  
                        File.Exists(favoriteInfo.favoriteFileName))
                    {
                        File.Delete(favoriteInfo.favoriteFileName);
                    }
                    break;

                case FavoriteType.folder:
                    // Takes index 0 over and over rather than using foreach: each nested remove
                    // shrinks favoriteInfo.favorList, and changing a List during foreach throws,
                    // while this loop ends when Count reaches 0.
                    while (favoriteInfo.favorList.Count > 0)
                    {
                        FavoriteInfo tmp = favoriteInfo.favorList[0];
                        favoriteInfo.remove(tmp);
                    }
                    break;
            }

            favorList.Remove(favoriteInfo);
            // The menu entry is removed only when both this folder and the child have one, so
            // trees built without menus still work.
            if (this.menuItem != null && favoriteInfo.menuItem != null)
            {
                menuItem.DropDownItems.Remove(favoriteInfo.menuItem);
            }
        }

        /// <summary>
        /// Unlinks a child without deleting any file, so it can be re-attached elsewhere with add.
        /// It removes the child's oldMenuItem from the menu and then clears that reference.
        /// </summary>
        public void cut(FavoriteInfo favoriteInfo)
        {
            if (favoriteInfo == null)
            {
                return;
            }

            favorList.Remove(favoriteInfo);
            if (this.menuItem != null && favoriteInfo.oldMenuItem != null)
            {
                menuItem.DropDownItems.Remove(favoriteInfo.oldMenuItem);
                favoriteInfo.oldMenuItem = null;
            }
        }

        /// <summary>
        /// Appends a new empty folder at the end with the same owning FavoriteList and links it
        /// back to this node through parent; unlike remove, no menu entry is touched.
        /// </summary>
        public FavoriteInfo addFolder(string folderName)
        {
            FavoriteInfo folderInfo = new FavoriteInfo(favoriteList, folderName);
            this.favorList.Add(folderInfo);
            folderInfo.parent = this;
            return folderInfo;
        }

        /// <summary>
        /// Appends the item and sets its parent. It does not remove the item from any earlier
        /// parent's favorList, so moving an item means calling cut on the old parent first.
        /// </summary>
        public FavoriteInfo add(FavoriteInfo favorInfo)
        {
            favorList.Add(favorInfo);
            favorInfo.parent = this;

            return favorInfo;
        }

        /// <summary>
        /// Reference test on direct children only; a grandchild gives false.
        /// </summary>
        public bool isChild(FavoriteInfo favoriteInfo)
        {
            foreach (FavoriteInfo f in this.favorList)
            {
                if (favoriteInfo == f)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Searches the whole subtree, but only favorite-type entries are compared; folders are
        /// only descended into. Passing a folder therefore gives false even when it sits under this
        /// node.
        /// </summary>
        public bool contains(FavoriteInfo favoriteInfo)
        {
            foreach (FavoriteInfo f in this.favorList)
            {
                switch (f.favoriteType)
                {
                    case FavoriteType.favorite:
                        if (favoriteInfo == f)
                        {
                            return true;
                        }
                        break;
                    case FavoriteType.folder:
                        if (f.contains(favoriteInfo))
                        {
                            return true;
                        }
                        break;
                }
            }

            return false;
        }

        public int indexOf(FavoriteInfo favoriteInfo)
        {
            return favorList.IndexOf(favoriteInfo);
        }


        /// <summary>
        /// Moves favoriteInfo to targetInfo's position. Both indexes are read before removal.
        /// Example: list [A,B,C], upItem(C,B): index 2, targetIndex 1, removing C gives [A,B],
        /// inserting at 1 gives [A,C,B]. An item already at index 0 is left alone.
        /// </summary>
        public void upItem(FavoriteInfo favoriteInfo, FavoriteInfo targetInfo)
        {
            int index = favorList.IndexOf(favoriteInfo);
            if (index == 0)
            {
                return;
            }

            int targetIndex = favorList.IndexOf(targetInfo);

            favorList.Remove(favoriteInfo);
            favorList.Insert(targetIndex, favoriteInfo);

            //表示メニュー上げ
            if (this.menuItem != null && favoriteInfo.menuItem != null)
            {
                // The target's menu index is taken before the moved item's entry is removed; when
                // moving up the target lies before the item, so the removal does not shift that
                // index.
                index = menuItem.DropDownItems.IndexOf(targetInfo.menuItem);
                menuItem.DropDownItems.Remove(favoriteInfo.menuItem);
                menuItem.DropDownItems.Insert(index, favoriteInfo.menuItem);
            }
        }

        /// <summary>
        /// Mirror of upItem. Example: [A,B,C], downItem(A,B): targetIndex 1 is read first, removing
        /// A gives [B,C], and inserting at the old index 1 puts A right after B, giving [B,A,C]. An
        /// item already last is left alone.
        /// </summary>
        public void downItem(FavoriteInfo favoriteInfo, FavoriteInfo targetInfo)
        {
            int index = favorList.IndexOf(favoriteInfo);
            if (index == favorList.Count - 1)
            {
                return;
            }

            int targetIndex = favorList.IndexOf(targetInfo);

            favorList.Remove(favoriteInfo);
            favorList.Insert(targetIndex, favoriteInfo);

            //表示メニュー移動
            if (this.menuItem != null && favoriteInfo.menuItem != null)
            {
                // Same trick in the menu: B's entry index is read while A is still before it, so
                // inserting at that index after removing A places A after B.
                index = menuItem.DropDownItems.IndexOf(targetInfo.menuItem);
                menuItem.DropDownItems.Remove(favoriteInfo.menuItem);
                menuItem.DropDownItems.Insert(index, favoriteInfo.menuItem);
            }
        }

        /// <summary>
        /// Deep copy. A favorite copy gets cloned media, player and comment-source settings, a new
        /// favoriteId from favoriteList.makeFavoriteId, and no favoriteFileName, so the copy has to
        /// be saved before it has its own file. A folder copy clones each child recursively. The
        /// root copy's parent is not set.
        /// </summary>
        public FavoriteInfo clone()
        {
            FavoriteInfo copyInfo = null;

            if (favoriteType == FavoriteType.favorite)
            {
                // playMediaInfo is used without a null check, so the source favorite must be
                // loaded, or built with media, before it can be cloned.
                PlayMediaInfo mediaInfo = this.playMediaInfo.clone();
                copyInfo = new FavoriteInfo(this.favoriteList, this.favoriteName,
                    mediaInfo, this.commentColor);

                if (this.playerInfo != null)
                {
                    copyInfo.playerInfo = this.playerInfo.clone();
                }
                copyInfo.commentShadow = this.commentShadow;
                // A fresh id keeps the copy from sharing a file name with the source, since
                // saveToFile names files after favoriteId.
                copyInfo.favoriteId = this.favoriteList.makeFavoriteId();


                foreach (CommentUrlInfo info in this.portalList)
                {
                    CommentUrlInfo cui = info.clone();
                    copyInfo.portalList.Add(cui);
                }

                // The NG list, graph settings, penalty-out flag and date are copied too: the copy
                // is marked loaded, so nothing reads them from a file.
                foreach (NGInfo ng in this.ngList.itemlist)
                {
                    copyInfo.ngList.add(ng.clone());
                }
                if (this.graphViewIniInfo != null)
                {
                    copyInfo.graphViewIniInfo = this.graphViewIniInfo.clone();
                }
                if (this.graphViewOption != null)
                {
                    copyInfo.graphViewOption = this.graphViewOption.clone();
                }
                copyInfo.isPenaltyOutUsed = this.isPenaltyOutUsed;
                copyInfo.registerDate = this.registerDate;

                copyInfo.isLoad = true;
            }

            else if (favoriteType == FavoriteType.folder)
            {
                // The new folder gets its own favorList; add then sets each cloned child's parent
                // to this copy.
                copyInfo = new FavoriteInfo(favoriteList, folderName);

                foreach (FavoriteInfo f in this.favorList)
                {
                    FavoriteInfo fi = f.clone();
                    copyInfo.add(fi);
                }
            }

            return copyInfo;
        }

        /// <summary>
        /// Gives the label for the node's kind: favoriteName for favorites, folderName for folders,
        /// and null for any other FavoriteType value.
        /// </summary>
        public override string ToString()
        {
            switch (favoriteType)
            {
                case FavoriteType.favorite:
                    return favoriteName;
                case FavoriteType.folder:
                    return folderName;
            }
            return null;
        }

        /// <summary>
        /// True when at least one comment source of this favorite is a realive history; on a
        /// folder, portalList is empty, so the answer is false.
        /// </summary>
        public bool isRealiveCheck()
        {
            bool unique = false;
            foreach (CommentUrlInfo info in this.portalList)
            {
                if (info.commentMediaType == CommentMediaType.realiveHistory)
                {
                    unique = true;
                    break;
                }
            }

            return unique;
        }

        /// <summary>
        /// Walks the subtree under this node and reports whether any favorite other than
        /// favoriteInfo has a realive comment source with the given historyId. Example: two
        /// favorites both hold history "h1"; asking from the root while excluding the first returns
        /// true because of the second. The check is by reference and uses case-sensitive Equals.
        /// </summary>
        public bool isRealiveUsed(FavoriteInfo favoriteInfo, string historyId)
        {
            bool used = false;
            if (favoriteType == FavoriteType.favorite)
            {
                if (this != favoriteInfo)
                {
                    foreach (CommentUrlInfo info in portalList)
                    {
                        if (info.commentMediaType == CommentMediaType.realiveHistory)
                        {
                            if (info.realiveHistory.historyId.Equals(historyId))
                            {
                                used = true;
                                break;
                            }
                        }
                    }
                }
            }
            else if (favoriteType == FavoriteType.folder)
            {
                foreach (FavoriteInfo f in this.favorList)
                {
                    if (f.isRealiveUsed(favoriteInfo, historyId))
                    {
                        used = true;
                        break;
                    }
                }
            }

            return used;
        }

        public void loadFromFile()
        {
            // Parser state for one forward pass. The block flags record which container element is
            // open, and commentUrlInfo, realiveHistory and realiveInfo hold the object that the
            // next child element attaches to.
            int commentCount = 0;
            int tmp;
            string tmpstring;
            string favoriteName ="";
            string commentUrl = "";
            string committed ="";
            string committedURL = "";
            // Never reassigned, so the Media branch sets commentColor to "" until a later
            // CommentOption element replaces it.
            string mediaColor = "";
            string chapterName = "";
            string bookmarkId = null;
            bool chapterTarget = false;
            List<TrackInfo> trackInfo = null;
            TrackInfo tr = null;
            CommentUrlInfo commentUrlInfo = null;
            RealiveHistory realiveHistory = null;
            RealiveInfo realiveInfo = null;
            bool useLiveMedia = false;
            bool blockMedia = false;  //mediaブロックチェック
            bool blockOption = false;  //optionブロックチェック
            bool blockCommentList = false;  //CommentListブロックチェック
            bool blockFile = false;  //Fileブロックチェック
            bool listNGInfo = false;  //NGInfoのリストチェック

            // Counts File entries skipped in the current FileList, either because they were
            // already listed or because the file no longer exists; FileList resets it.
            int deleteCount = 0;
            XmlTextReader xmlreader = null;

            // Declared once for the whole pass, so a LiveMedia without a recognized boardtype
            // falls back to net, and the value last set is what Live2ch uses to build
            // Board2chInfo.
            Quarivex.lib.lib2ch.Board2chType boardType = Quarivex.lib.lib2ch.Board2chType.net;
            // Clears earlier error state so that a failure recorded below describes only this
            // load.
            ErrorInfo.Instance.ClearError();

            // With no file name there is nothing to read; isLoad is set to false and no exception
            // is thrown.
            if (favoriteFileName == null)
            {
                this.isLoad = false;
                return;
            }

            try
            {
                // Comment sources and top-level NG filters are cleared so that reloading does not
                // duplicate them. graphViewOption, graphViewIniInfo, playerInfo and
                // isPenaltyOutUsed are not reset, so values from earlier stay when the file lacks
                // those elements.
                if (this.portalList != null)
                {
                    this.portalList.Clear();
                }

                if (ngList != null)
                {
                    ngList.itemlist.Clear();
                }
                xmlreader = new XmlTextReader(favoriteFileName);
                // With DtdProcessing.Prohibit the reader throws on any DOCTYPE, which the catch
                // below reports as a load error.
                xmlreader.DtdProcessing = DtdProcessing.Prohibit;

                // Consumes the document's first node, which FileSave writes as the XML
                // declaration, before the element loop starts.
                xmlreader.Read();
                // Elements are matched by local name at any depth. Correct nesting is enforced
                // only through the flags and current-object checks, each of which throws a format
                // error tagged with its own code.
                while (xmlreader.Read())
                {
                    if (xmlreader.NodeType == XmlNodeType.Element)
                    {
                        // Root element: version, id, name and optional registerDate are checked
                        // here before any content element is read.
                        if (xmlreader.LocalName.Equals("Bookmark"))
                        {
                            tmpstring = xmlreader.GetAttribute("version");
                            if ( (tmpstring == null) || (tmpstring.Length == 0))
                            {
                                throw new Exception("お気に入りファイルのフォーマットが不正です。(Code001)");
                            }

                            try
                            {
                                // Parsed with InvariantCulture so that "6.1" reads as 6.1 whatever
                                // the system culture; "abc" fails and "5.9" passes parsing but is
                                // then rejected as below 6.0.
                                this.fileVersion = decimal.Parse(tmpstring, CultureInfo.InvariantCulture);
                            }

                            catch
                            {
                                throw new Exception("お気に入りファイルのフォーマットが不正です。(Code001)");
                            }
                            if (this.fileVersion < dec_version_6_0)
                            {
                                throw new Exception("お気に入りファイルのフォーマットが不正です。(Code001)");
                            }


                            // Saved items must carry an id equal to the expected favoriteId; a
                            // missing id gives Code001 and a different one gives Code002.
                            // Temporary items skip this and later take the file's id, which is
                            // null if the attribute is absent.
                            if (!isTmp)
                            {
                                bookmarkId = xmlreader.GetAttribute("id");
                                if (bookmarkId == null)
                                {
                                    throw new Exception("お気に入りファイルのフォーマットが不正です。(Code001)");
                                }

                                if (!(bookmarkId.Equals(this.favoriteId)))
                                {
                                    throw new Exception("お気に入りファイルのフォーマットが不正です。(Code002)");
                                }
                            }

                            // The name attribute is required, and the file's value replaces the
                            // in-memory name when the two differ.
                            favoriteName = xmlreader.GetAttribute("name");
                            if (favoriteName == null)
                            {
                                throw new Exception("お気に入りファイルのフォーマットが不正です。(Code003)");
                            }

                            if (!(favoriteName.Equals(this.favoriteName)))
                            {
                                this.favoriteName = favoriteName;
                            }

                            // registerDate is optional, and an absent or empty value leaves the
                            // property as it was. A non-numeric value gives Code004.
                            string sDate = xmlreader.GetAttribute("registerDate");
                            long lDate = 0;
                            if (sDate != null && sDate.Length > 0)
                            {
                                try
                                {
                                    lDate = Int64.Parse(sDate);
                                    this.registerDate = player.utils.DateTimeUtils.getUnixTime(lDate);
                                }

                                catch
                                {
                                    throw new Exception("お気に入りファイルのフォーマットが不正です。(Code004)");
                                }
                            }
                        }

                        else if (xmlreader.LocalName.Equals("Media"))
                        {
                            // A second Media element before the first one closes gives Code005.
                            if (blockMedia)
                            {
                                throw new Exception("お気に入りファイルのフォーマットが不正です。(Code005)");
                            }

                            blockMedia = true;

                            tmpstring = xmlreader.GetAttribute("type");
                            try
                            {

                                // A missing or non-numeric type becomes 0 (movie). A numeric value
                                // other than 0 or 1 matches no case, so playMediaInfo is left as
                                // it was.
                                tmp = Int32.Parse(tmpstring);

                            }
                            catch (Exception)
                            {

                                tmp = 0;
                            }

                            switch (tmp)
                            {

                                // type = 0 ムービー　movie
                                // type = 1 DVD
                                case media_movie:
                                    commentUrl = xmlreader.GetAttribute("filename");
                                    if (commentUrl == null)
                                    {
                                        throw new Exception("お気に入りファイルのフォーマットが不正です。(Code005)");
                                    }
                                    // Name, colour and id are re-applied together with the new
                                    // media; the colour is "" here and is normally overwritten by
                                    // the CommentOption element that FileSave writes after Media.
                                    this.playMediaInfo = new PlayMediaInfo(commentUrl);
                                    this.favoriteName = favoriteName;
                                    this.commentColor = mediaColor;
                                    this.favoriteId = bookmarkId;
                                    break;

                                case media_dvd:
                                    commentUrl = xmlreader.GetAttribute("dvddrive");
                                    if (commentUrl == null)
                                    {
                                        throw new Exception("お気に入りファイルのフォーマットが不正です。(Code005)");
                                    }
                                    // The same trackInfo list is handed to PlayMediaInfo and
                                    // filled later by the Chapter elements inside this Media
                                    // element.
                                    trackInfo = new List<TrackInfo>();
                                    this.playMediaInfo = new PlayMediaInfo(commentUrl, trackInfo);
                                    this.favoriteName = favoriteName;
                                    this.commentColor = mediaColor;
                                    this.favoriteId = bookmarkId;
                                    break;

                            }
                        }

                        else if (xmlreader.LocalName.Equals("Option"))
                        {
                            // Option is a container that may appear only once at a time;
                            // CommentOption below checks its flag.
                            if (blockOption)
                            {
                                throw new Exception("お気に入りファイルのフォーマットが不正です。(Code005)");
                            }

                            blockOption = true;
                        }

                        else if (xmlreader.LocalName.Equals("CommentOption"))
                        {
                            if (!blockOption)
                            {
                                throw new Exception("お気に入りファイルのフォーマットが不正です。(Code005)");
                            }

                            // A colour that is missing or fails checkColor is replaced by "white"
                            // instead of being rejected.
                            commentColor = xmlreader.GetAttribute("color");
                            if (commentColor == null || !utils.DalvoDexUtils.checkColor(commentColor))
                            {
                                commentColor = "white";
                            }

                            // shadow is optional and false when absent or blank; a value
                            // bool.Parse rejects, such as "yes", gives Code003.
                            tmpstring = xmlreader.GetAttribute("shadow");
                            if (tmpstring != null && tmpstring.Trim().Length > 0)
                            {
                                try
                                {
                                    commentShadow = bool.Parse(tmpstring);
                                }
                                catch (Exception)
                                {

                                    throw new Exception("お気に入りファイルのフォーマットが不正です。(Code003)");
                                }
                            }
                            else
                            {
                                commentShadow = false;
                            }
                        }

                        else if (xmlreader.LocalName.Equals("CommentList"))
                        {
                            if (blockCommentList)
                            {
                                throw new Exception("お気に入りファイルのフォーマットが不正です。(Code012)");
                            }

                            blockCommentList = true;
                        }

                        else if (xmlreader.LocalName.Equals("Comment"))
                        {
                            // Every Comment must sit inside CommentList, or Code012 is thrown.
                            if (!blockCommentList)
                            {
                                throw new Exception("お気に入りファイルのフォーマットが不正です。(Code012)");
                            }

                            commentUrlInfo = new CommentUrlInfo();
                            //commentCount
                            tmpstring = xmlreader.GetAttribute("commentcount");

                            try
                            {
                                // A missing or bad commentcount falls back to 1000 instead of
                                // failing the load; for example commentcount="abc" gives 1000.
                                commentCount = int.Parse(tmpstring);
                            }

                            catch (Exception)
                            {
                                commentCount = 1000;
                            }
                            commentUrlInfo.commentCount = commentCount;

                            tmpstring = xmlreader.GetAttribute("type");
                            // With no type attribute the entry is read as a plain URL source, the
                            // same as type="url".
                            if (tmpstring != null && tmpstring.Trim().Length > 0)
                            {

                                if (comment_url.Equals(tmpstring))
                                {
                                    commentUrlInfo.commentMediaType = CommentMediaType.commentUrl;
                                    commentUrl = xmlreader.GetAttribute("commenturl");
                                    commentUrlInfo.commentUrl = commentUrl;
                                }
                                else if (comment_realive.Equals(tmpstring))
                                {
                                    // A realive source gets a new RealiveHistory that becomes the
                                    // current history; RealiveHistory, Live, FileList and NGList
                                    // elements inside this Comment attach to it until the Comment
                                    // closes.
                                    commentUrlInfo.commentMediaType = CommentMediaType.realiveHistory;
                                    realiveHistory = new RealiveHistory();
                                    realiveHistory.historyType = RealiveHistoryType.player;
                                    commentUrlInfo.realiveHistory = realiveHistory;

                                    //historyId
                                    tmpstring = xmlreader.GetAttribute("historyid");
                                    // historyid must be non-blank, otherwise Code021.
                                    if (tmpstring == null || tmpstring.Trim().Length == 0)
                                    {
                                        throw new Exception("お気に入りファイルのフォーマットが不正です。(Code021)");
                                    }
                                    realiveHistory.historyId = tmpstring;
                                }
                                else if (comment_localFile.Equals(tmpstring))
                                {
                                    commentUrlInfo.commentMediaType = CommentMediaType.localFile;
                                    tmpstring = xmlreader.GetAttribute("filetype");
                                    // Only the four filetype strings are accepted, and filepath
                                    // must be non-blank; both are checked before the entry is
                                    // added.
                                    if (filetype_nico.Equals(tmpstring))
                                    {
                                        commentUrlInfo.commentFileType = CommentFileType.nico;
                                    }
                                    else if (filetype_himawari.Equals(tmpstring))
                                    {
                                        commentUrlInfo.commentFileType = CommentFileType.himawari;
                                    }
                                    else if (filetype_momo.Equals(tmpstring))
                                    {
                                        commentUrlInfo.commentFileType = CommentFileType.momo;
                                    }
                                    else if (filetype_nosub.Equals(tmpstring))
                                    {
                                        commentUrlInfo.commentFileType = CommentFileType.nosub;
                                    }
                                    else
                                    {
                                        throw new Exception("お気に入りファイルのフォーマットが不正です。(Code031)");
                                    }

                                    tmpstring = xmlreader.GetAttribute("filepath");
                                    if (tmpstring == null || tmpstring.Trim().Length == 0)
                                    {
                                        throw new Exception("お気に入りファイルのフォーマットが不正です。(Code032)");
                                    }
                                    commentUrlInfo.commentFilePath = tmpstring;
                                }
                                else
                                {
                                    throw new Exception("お気に入りファイルのフォーマットが不正です。(Code033)");
                                }
                            }
                            else
                            {
                                commentUrlInfo.commentMediaType = CommentMediaType.commentUrl;
                                commentUrl = xmlreader.GetAttribute("commenturl");
                                commentUrlInfo.commentUrl = commentUrl;
                            }


                            // The entry is added before postStart and postEnd are read, so the
                            // range values are set on an object that is already in portalList.
                            this.portalList.Add(commentUrlInfo);

                            tmpstring = xmlreader.GetAttribute("postStart");
                            // postStart and postEnd are both required once postStart is present.
                            // Example: postStart="60" postEnd="120" gives a range from 60 to 120,
                            // while postStart="60" alone gives Code042.
                            if (tmpstring != null && tmpstring.Trim().Length > 0)
                            {
                                try
                                {
                                    commentUrlInfo.isPostCommentRange = true;
                                    commentUrlInfo.postCommentRange.startTime 
                                        = int.Parse(tmpstring);
                                }

                                catch (Exception)
                                {
                                    throw new Exception("お気に入りファイルのフォーマットが不正です。(Code041)");
                                }

                                tmpstring = xmlreader.GetAttribute("postEnd");
                                if (tmpstring == null || tmpstring.Trim().Length == 0)
                                {
                                    throw new Exception("お気に入りファイルのフォーマットが不正です。(Code042)");
                                }
                                try
                                {
                                    commentUrlInfo.postCommentRange.endTime
                                        = int.Parse(tmpstring);
                                }
                                catch (Exception)
                                {
                                    throw new Exception("お気に入りファイルのフォーマットが不正です。(Code043)");
                                }
                            }

                        }
                        else if (xmlreader.LocalName.Equals("CommentShift"))
                        {
                            // A shift belongs to the Comment currently open; commentUrlInfo is set
                            // to null when a Comment closes, so a stray CommentShift gives
                            // Code052.
                            if (commentUrlInfo == null)
                            {
                                throw new Exception("お気に入りファイルのフォーマットが不正です。(Code052)");
                            }

                            CommentShiftInfo csInfo = new CommentShiftInfo();

                            tmpstring = xmlreader.GetAttribute("position");

                            try
                            {
                                csInfo.targetPosition = int.Parse(tmpstring);
                            }
                            catch (Exception)
                            {
                                throw new Exception("お気に入りファイルのフォーマットが不正です。(Code053)");
                            }

                            tmpstring = xmlreader.GetAttribute("mode");
                            // The mode picks which numeric attribute is required: prev and back
                            // need shift, set needs viewpos, and none needs nothing. Example:
                            // mode="back" shift="15" gives backShift with shift 15; an unknown
                            // mode gives Code057.
                            if ("none".Equals(tmpstring))
                            {
                                csInfo.mode = CommentShiftMode.noShift;
                            }
                            else if ("prev".Equals(tmpstring))
                            {
                                csInfo.mode = CommentShiftMode.prevShift;

                                tmpstring = xmlreader.GetAttribute("shift");
                                try
                                {
                                    csInfo.shift = int.Parse(tmpstring);
                                }
                                catch (Exception)
                                {
                                    throw new Exception("お気に入りファイルのフォーマットが不正です。(Code054)");
                                }
                            }
                            else if ("back".Equals(tmpstring))
                            {
                                csInfo.mode = CommentShiftMode.backShift;

                                tmpstring = xmlreader.GetAttribute("shift");
                                try
                                {
                                    csInfo.shift = int.Parse(tmpstring);
                                }
                                catch (Exception)
                                {
                                    throw new Exception("お気に入りファイルのフォーマットが不正です。(Code055)");
                                }
                            }
                            else if ("set".Equals(tmpstring))
                            {
                                csInfo.mode = CommentShiftMode.setTime;

                                tmpstring = xmlreader.GetAttribute("viewpos");
                                try
                                {
                                    csInfo.viewPos = int.Parse(tmpstring);
                                }
                                catch (Exception)
                                {
                                    throw new Exception("お気に入りファイルのフォーマットが不正です。(Code056)");
                                }
                            }
                            else
                            {
                                throw new Exception("お気に入りファイルのフォーマットが不正です。(Code057)");
                            }

                            commentUrlInfo.commentShiftList.Add(csInfo);
                        }
                        else if (xmlreader.LocalName.Equals("Chapter"))
                        {

                            //chapterName
                            chapterName = xmlreader.GetAttribute("name");

                            // A chapter's source URL is stored under the attribute named by
                            // comment_url ("url"), the same name FileSave uses.
                            committedURL = xmlreader.GetAttribute(comment_url);

                            committed = xmlreader.GetAttribute("target");
                            // Only the exact string "yes" marks a chapter as a comment target; any
                            // other value or a missing attribute gives false.
                            if (committed == "yes")
                            {
                                chapterTarget = true;
                            }
                            else
                            {
                                chapterTarget = false;
                            }

                            tr = new TrackInfo();
                            tr.TrackName = chapterName;
                            tr.SourceURL = committedURL;
                            tr.commentTarget = chapterTarget;
                            // trackInfo exists only between a DVD Media start and its end tag, so
                            // a Chapter elsewhere dereferences null; the catch below reports that
                            // as a load error.
                            trackInfo.Add(tr);
                        }
                        else if (xmlreader.LocalName.Equals("RealiveHistory"))
                        {
                            // RealiveHistory is valid only inside a realive Comment; otherwise
                            // realiveHistory is null and Code061 is thrown.
                            if (realiveHistory == null)
                            {
                                throw new Exception("お気に入りファイルのフォーマットが不正です。(Code061)");
                            }

                            realiveInfo = new RealiveInfo();

                            tmpstring = xmlreader.GetAttribute("id");
                            realiveInfo.Id = tmpstring;

                            tmpstring = xmlreader.GetAttribute("name");
                            realiveInfo.RealiveName = tmpstring;

                            tmpstring = xmlreader.GetAttribute("type");
                            // A missing type means normal; tcnote additionally requires tcnoteid
                            // (Code064), and any other value gives Code063.
                            if (tmpstring != null)
                            {
                                if ("normal".Equals(tmpstring))
                                {
                                    realiveInfo.realiveType = RealiveType.normal;
                                }
                                else if ("tcnote".Equals(tmpstring))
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
                                tmpstring = xmlreader.GetAttribute("tcnoteid");
                                if (tmpstring == null)
                                {
                                    throw new Exception("お気に入りファイルのフォーマットが不正です。(Code064)");
                                }
                                else
                                {
                                    realiveInfo.tcNoteId = tmpstring;
                                }
                            }

                            // Attached at once, so that FileList further down can read
                            // realiveHistory.realiveInfo.liveMedia.
                            realiveHistory.realiveInfo = realiveInfo;

                        }
                        else if (xmlreader.LocalName.Equals("Realive"))
                        {
                            // Realive needs the RealiveInfo opened by RealiveHistory; realiveInfo
                            // is set to null at RealiveHistory's end tag.
                            if (realiveInfo == null)
                            {
                                throw new Exception("お気に入りファイルのフォーマットが不正です。(Code071)");
                            }

                            tmpstring = xmlreader.GetAttribute("setdate");
                            if (tmpstring != null)
                            {
                                try
                                {
                                    realiveInfo.appInfo.liveDateFlag = Boolean.Parse(tmpstring);
                                }
                                catch (Exception)
                                {
                                    throw new Exception("お気に入りファイルのフォーマットが不正です。(Code072)");
                                }
                            }

                            tmpstring = xmlreader.GetAttribute("date");
                            try
                            {
                                // DateTime.Parse uses the current culture; FileSave writes the
                                // value with "yyyy/MM/dd HH:mm:ss", so the two agree when the file
                                // is read on a culture that accepts that layout.
                                realiveInfo.appInfo.liveDate = DateTime.Parse(tmpstring);
                            }
                            catch (Exception)
                            {
                                throw new Exception("お気に入りファイルのフォーマットが不正です。(Code073)");
                            }

                            string endTmp = xmlreader.GetAttribute("isEndDate");
                            if (endTmp != null)
                            {
                                try
                                {
                                    realiveInfo.appInfo.isEndDate = bool.Parse(endTmp);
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

                            // endDate is read, and is required, only when isEndDate parsed as
                            // true.
                            if (realiveInfo.appInfo.isEndDate)
                            {
                                endTmp = xmlreader.GetAttribute("endDate");
                                try
                                {
                                    realiveInfo.appInfo.endDate = DateTime.Parse(endTmp);
                                }

                                catch (Exception)
                                {
                                    throw new Exception("お気に入りファイルのフォーマットが不正です。(Code075)");
                                }
                            }
                        }
                        else if (xmlreader.LocalName.Equals("LiveMedia"))
                        {
                            if (realiveInfo == null)
                            {
                                throw new Exception("お気に入りファイルのフォーマットが不正です。(Code081)");
                            }

                            tmpstring = xmlreader.GetAttribute("type");
                            // The type picks the live source. A 2ch source also reads boardtype,
                            // where anything unrecognized becomes net; an unknown type gives
                            // Code082.
                            if ("2ch".Equals(tmpstring))
                            {
                                realiveInfo.liveMedia.media = LiveMediaEnum.live2ch;

                                tmpstring = xmlreader.GetAttribute("boardtype");
                                if ("net".Equals(tmpstring))
                                {
                                    boardType = Quarivex.lib.lib2ch.Board2chType.net;
                                }
                                else if ("open".Equals(tmpstring))
                                {
                                    boardType = Quarivex.lib.lib2ch.Board2chType.open;
                                }
                                else if ("sc".Equals(tmpstring))
                                {
                                    boardType = Quarivex.lib.lib2ch.Board2chType.sc;
                                }
                                else
                                {
                                    boardType = Quarivex.lib.lib2ch.Board2chType.net;
                                }
                                realiveInfo.liveMedia.boardType = boardType;
                            }
                            else if ("twitter".Equals(tmpstring))
                            {
                                realiveInfo.liveMedia.media = LiveMediaEnum.twitter;
                            }
                            else if ("nicojk".Equals(tmpstring))
                            {
                                realiveInfo.liveMedia.media = LiveMediaEnum.liveNico;
                            }
                            else
                            {
                                throw new Exception("お気に入りファイルのフォーマットが不正です。(Code082)");
                            }

                            // Marks that a LiveMedia element is open; Live2ch, Twitter and
                            // Niconico each require it, and LiveMedia's end tag clears it.
                            useLiveMedia = true;
                        }
                        else if (xmlreader.LocalName.Equals("Live2ch"))
                        {
                            if (realiveInfo == null)
                            {
                                throw new Exception("お気に入りファイルのフォーマットが不正です。(Code091)");
                            }

                            if (!useLiveMedia)
                            {
                                throw new Exception("お気に入りファイルのフォーマットが不正です。(Code092)");
                            }


                            tmpstring = xmlreader.GetAttribute("regexp");
                            try
                            {
                                // regexp must be "True" or "False" in a form bool.Parse accepts; a
                                // missing value throws, and every Live2ch failure here is reported
                                // as Code093.
                                realiveInfo.liveMedia.useRegExp = bool.Parse(tmpstring);
                            }
                            catch (Exception)
                            {
                                throw new Exception("お気に入りファイルのフォーマットが不正です。(Code093)");
                            }

                            tmpstring = xmlreader.GetAttribute("threadname");
                            if (tmpstring == null || tmpstring.Length == 0)
                            {
                                throw new Exception("お気に入りファイルのフォーマットが不正です。(Code093)");
                            }
                            else
                            {
                                realiveInfo.liveMedia.thread = tmpstring;
                            }

                            string boardName = xmlreader.GetAttribute("boardname");
                            if (boardName == null || boardName.Length == 0)
                            {
                                throw new Exception("お気に入りファイルのフォーマットが不正です。(Code093)");
                            }

                            string boardUrl = xmlreader.GetAttribute("boardurl");
                            if (boardUrl == null || boardUrl.Length == 0)
                            {
                                throw new Exception("お気に入りファイルのフォーマットが不正です。(Code093)");
                            }

                            // The board type comes from the enclosing LiveMedia element, kept in
                            // the boardType local.
                            realiveInfo.liveMedia.boardInfo
                                = new Quarivex.lib.lib2ch.Board2chInfo(boardName, boardUrl, boardType);
                        }
                        else if (xmlreader.LocalName.Equals("Twitter"))
                        {
                            if (realiveInfo == null)
                            {
                                throw new Exception("お気に入りファイルのフォーマットが不正です。(Code101)");
                            }

                            if (!useLiveMedia)
                            {
                                throw new Exception("お気に入りファイルのフォーマットが不正です。(Code102)");
                            }

                            tmpstring = xmlreader.GetAttribute("hash");
                            // hash is optional, so HashTag can be null after loading.
                            realiveInfo.liveMedia.HashTag = tmpstring;
                        }
                        else if (xmlreader.LocalName.Equals("Niconico"))
                        {
                            if (realiveInfo == null)
                            {
                                throw new Exception("お気に入りファイルのフォーマットが不正です。(Code111)");
                            }

                            if (!useLiveMedia)
                            {
                                throw new Exception("お気に入りファイルのフォーマットが不正です。(Code112)");
                            }

                            tmpstring = xmlreader.GetAttribute("type");
                            overlay.NicoLiveAPI.NicoChannelListInfo channel = null;
                            // The type picks the channel-list class to create: tv, radio or bs;
                            // anything else gives Code113.
                            if ("tv".Equals(tmpstring))
                            {
                                channel = new overlay.NicoLiveAPI.NicoChannelListInfo();
                            }
                            else if ("radio".Equals(tmpstring))
                            {
                                channel = new overlay.NicoLiveAPI.NicoRadioChannelListInfo();
                            }
                            else if ("bs".Equals(tmpstring))
                            {
                                channel = new overlay.NicoLiveAPI.NicoBsChannelListInfo();
                            }
                            else
                            {
                                throw new Exception("お気に入りファイルのフォーマットが不正です。(Code113)");
                            }

                            tmpstring = xmlreader.GetAttribute("id");
                            try
                            {
                                channel.channelId = Int32.Parse(tmpstring);
                            }
                            catch (Exception)
                            {
                                throw new Exception("お気に入りファイルのフォーマットが不正です。(Code114)");
                            }

                            tmpstring = xmlreader.GetAttribute("no");
                            try
                            {
                                channel.no = Int32.Parse(tmpstring);
                            }
                            catch (Exception)
                            {
                                throw new Exception("お気に入りファイルのフォーマットが不正です。(Code115)");
                            }

                            tmpstring = xmlreader.GetAttribute("name");
                            channel.channelName = tmpstring;

                            tmpstring = xmlreader.GetAttribute("videoId");
                            channel.videoId = tmpstring;

                            // radikoId is read only when the created object reports the radio
                            // channel type, which is the case FileSave writes it for.
                            if (channel.channelType == overlay.NicoLiveAPI.NicoChannelType.radio)
                            {
                                tmpstring = xmlreader.GetAttribute("radikoId");
                                ((overlay.NicoLiveAPI.NicoRadioChannelListInfo)channel).radikoId = tmpstring;
                            }

                            realiveInfo.liveMedia.channelListInfo = channel;

                        }
                        else if (xmlreader.LocalName.Equals("Live"))
                        {
                            // Live carries the history's start and end times; both must parse,
                            // giving Code122 and Code123 otherwise.
                            if (realiveHistory == null)
                            {
                                throw new Exception("お気に入りファイルのフォーマットが不正です。(Code121)");
                            }

                            tmpstring = xmlreader.GetAttribute("start");

                            try
                            {
                                realiveHistory.startDate = DateTime.Parse(tmpstring);
                            }
                            catch (Exception)
                            {
                                throw new Exception("お気に入りファイルのフォーマットが不正です。(Code122)");
                            }

                            tmpstring = xmlreader.GetAttribute("end");
                            try
                            {
                                realiveHistory.endDate = DateTime.Parse(tmpstring);
                            }
                            catch (Exception)
                            {
                                throw new Exception("お気に入りファイルのフォーマットが不正です。(Code123)");
                            }
                        }
                        else if (xmlreader.LocalName.Equals("FileList"))
                        {
                            if (realiveHistory == null)
                            {
                                throw new Exception("お気に入りファイルのフォーマットが不正です。(Code131)");
                            }

                            // Opens the File block and starts a new skip count for this list.
                            blockFile = true;

                            deleteCount = 0;

                            tmpstring = xmlreader.GetAttribute("filetype");
                            // Uses the realiveInfo attached at RealiveHistory's start. A blank
                            // filetype is defaulted by live source: live2ch allows only "dat",
                            // twitter allows "xml" or "json", liveNico allows only "xml". For
                            // example filetype="json" under live2ch gives Code132.
                            if (realiveHistory.realiveInfo.liveMedia.media == LiveMediaEnum.live2ch)
                            {
                                if (tmpstring == null || tmpstring.Trim().Length == 0)
                                {
                                    tmpstring = "dat";
                                }
                                else
                                {
                                    if (!("dat").Equals(tmpstring))
                                    {
                                        throw new Exception("お気に入りファイルのフォーマットが不正です。(Code132)");
                                    }
                                }
                               
                                realiveHistory.fileType = tmpstring;
                            }
                            else if (realiveHistory.realiveInfo.liveMedia.media == LiveMediaEnum.twitter)
                            {
                                if (tmpstring == null || tmpstring.Trim().Length == 0)
                                {
                                    tmpstring = "xml";
                                }
                                else
                                {
                                    if (!("xml").Equals(tmpstring) && !("json").Equals(tmpstring))
                                    {
                                        throw new Exception("お気に入りファイルのフォーマットが不正です。(Code133)");
                                    }
                                }
                                realiveHistory.fileType = tmpstring;
                            }
                            else if (realiveHistory.realiveInfo.liveMedia.media == LiveMediaEnum.liveNico)
                            {
                                if (tmpstring == null || tmpstring.Trim().Length == 0)
                                {
                                    tmpstring = "xml";
                                }
                                else
                                {
                                    if (!("xml").Equals(tmpstring))
                                    {
                                        throw new Exception("お気に入りファイルのフォーマットが不正です。(Code134)");
                                    }
                                }
                                realiveHistory.fileType = tmpstring;
                            }


                        }
                        else if (xmlreader.LocalName.Equals("File"))
                        {

                            if (realiveHistory == null)
                            {
                                throw new Exception("お気に入りファイルのフォーマットが不正です。(Code141)");
                            }

                            if (!blockFile)
                            {
                                throw new Exception("お気に入りファイルのフォーマットが不正です。(Code142)");
                            }

                            // index and name are both required, giving Code143 and Code144. Names
                            // already in the list and files missing on disk are counted in
                            // deleteCount and skipped instead of failing.
                            tmpstring = xmlreader.GetAttribute("index");
                            if (tmpstring == null || tmpstring.Trim().Length == 0)
                            {
                                throw new Exception("お気に入りファイルのフォーマットが不正です。(Code143)");
                            }

                            committed = xmlreader.GetAttribute("name");
                            if (committed == null || committed.Trim().Length == 0)
                            {
                                throw new Exception("お気に入りファイルのフォーマットが不正です。(Code144)");
                            }


                            try
                            {
                                int index = int.Parse(tmpstring);
                                if (realiveHistory.fileList.Contains(committed))
                                {
                                    deleteCount++;
                                }
                                else if (File.Exists(committed))
                                {
                                    // FileSave numbers files 1, 2, 3 in list order. With file 2
                                    // missing: file 1 is added (0-0 > 1 is false, so Add), file 2
                                    // is skipped (deleteCount 1), file 3 is added (1-1 > 3 is
                                    // false), giving [file1, file3].
                                    if ((realiveHistory.fileList.Count - deleteCount) > index)
                                    {
                                        realiveHistory.fileList.Insert(index, committed);
                                    }
                                    else
                                    {
                                        realiveHistory.fileList.Add(committed);
                                    }

                                    index -= deleteCount;

                                }
                                else
                                {
                                    deleteCount++;
                                }

                            }
                            catch (Exception)
                            {
                                // Any failure in this block, including a non-numeric index, is
                                // reported as Code145.
                                throw new Exception("お気に入りファイルのフォーマットが不正です。(Code145)");
                            }

                        }

                        else if (xmlreader.LocalName.Equals("NGList"))
                        {
                            // Outside a realive Comment the favorite's own ngList is replaced by a
                            // new empty list; inside one, the history gets a new list. NGInfo
                            // elements then go to whichever list was chosen.
                            listNGInfo = true;
                            if(realiveHistory == null)
                            {
                                ngList = new NGCommentList();
                            }
                            else
                            {
                                realiveHistory.ngList = new List<NGInfo>();
                            }
                        }
                        else if (xmlreader.LocalName.Equals("NGInfo"))
                        {
                            if(!listNGInfo)
                            {
                                throw new Exception("お気に入りファイルのフォーマットが不正です。(Code161)");
                            }

                            NGInfo ng = new overlay.data.NGInfo();
                            tmpstring = xmlreader.GetAttribute("type");
                            // type must be id or comment (Code162), and regexp must parse as a
                            // bool (Code164).
                            if("id".Equals(tmpstring))
                            {
                                ng.ngType = NGInfoType.id;
                            }
                            else if("comment".Equals(tmpstring))
                            {
                                ng.ngType = NGInfoType.comment;
                            }
                            else
                            {
                                throw new Exception("お気に入りファイルのフォーマットが不正です。(Code162)");
                            }
                           
                            tmpstring = xmlreader.GetAttribute("regexp");
                            try
                            {
                                ng.isRegExp = Boolean.Parse(tmpstring);
                            }
                            catch(Exception)
                            {
                                throw new Exception("お気に入りファイルのフォーマットが不正です。(Code164)");
                            }
                            
                            ng.text = xmlreader.GetAttribute("text");
                            // Text is required for comment filters and for any regular-expression
                            // filter; a plain id filter may have empty or missing text.
                            if(ng.ngType == NGInfoType.comment || ng.isRegExp)
                            {
                                if (ng.text == null || ng.text.Trim().Length ==0)
                                {
                                    throw new Exception("お気に入りファイルのフォーマットが不正です。(Code163)");
                                }
                            }


                            if(realiveHistory == null)
                            {
                                this.ngList.add(ng);
                            }
                            else
                            {
                                realiveHistory.ngList.Add(ng);
                            }
                        }
                        else if(xmlreader.LocalName.Equals("GraphViewOption"))
                        {
                            // Creates the graph options only if none exist yet, so an object from
                            // an earlier load or assignment is reused and its fields are
                            // overwritten by the elements below.
                            if(this.graphViewOption == null)
                            {
                                this.graphViewOption = new GraphViewOption();
                            }
                        }
                        else if (xmlreader.LocalName.Equals("GraphViewPosition"))
                        {
                            // GraphViewPosition must follow a GraphViewOption, otherwise Code181
                            // is thrown.
                            if (this.graphViewOption == null)
                            {
                                throw new Exception("お気に入りファイルのフォーマットが不正です。(Code181)");
                            }

                            if (this.graphViewIniInfo == null)
                            {
                                this.graphViewIniInfo = new GraphViewIniInfo();
                            }

                            tmpstring = xmlreader.GetAttribute("left");
                            try
                            {
                                // A missing attribute makes Trim throw on null, which the bare
                                // catch turns into the same format error as bad digits; negative
                                // values are rejected separately, each dimension with its own
                                // code.
                                this.graphViewIniInfo.left = int.Parse(tmpstring.Trim());
                            }
                            catch
                            {
                                throw new Exception("お気に入りファイルのフォーマットが不正です。(Code183)");
                            }

                            if (this.graphViewIniInfo.left < 0)
                            {
                                throw new Exception("お気に入りファイルのフォーマットが不正です。(Code184)");
                            }

                            tmpstring = xmlreader.GetAttribute("top");
                            try
                            {
                                this.graphViewIniInfo.top = int.Parse(tmpstring.Trim());
                            }
                            catch
                            {
                                throw new Exception("お気に入りファイルのフォーマットが不正です。(Code185)");
                            }

                            if (this.graphViewIniInfo.top < 0)
                            {
                                throw new Exception("お気に入りファイルのフォーマットが不正です。(Code186)");
                            }

                            tmpstring = xmlreader.GetAttribute("width");
                            try
                            {
                                this.graphViewIniInfo.width = int.Parse(tmpstring.Trim());
                            }
                            catch
                            {
                                throw new Exception("お気に入りファイルのフォーマットが不正です。(Code187)");
                            }

                            if (this.graphViewIniInfo.width < 0)
                            {
                                throw new Exception("お気に入りファイルのフォーマットが不正です。(Code188)");
                            }

                            tmpstring  = xmlreader.GetAttribute("height");
                            try
                            {
                                this.graphViewIniInfo.height = int.Parse(tmpstring.Trim());
                            }
                            catch
                            {
                                throw new Exception("お気に入りファイルのフォーマットが不正です。(Code189)");
                            }

                            if (this.graphViewIniInfo.height < 0)
                            {
                                throw new Exception("お気に入りファイルのフォーマットが不正です。(Code190)");
                            }

                            tmpstring = xmlreader.GetAttribute("initpath");
                            // initpath is optional; a blank value keeps the earlier
                            // graphImageDirectory.
                            if (tmpstring != null && tmpstring.Trim().Length > 0)
                            {
                                this.graphViewIniInfo.graphImageDirectory = tmpstring;
                            }
                        }
                        else if (xmlreader.LocalName.Equals("CommentGraph"))
                        {
                            if (this.graphViewOption == null)
                            {
                                throw new Exception("お気に入りファイルのフォーマットが不正です。(Code201)");
                            }

                            // Each graph colour is required, trimmed and checked with checkColor;
                            // unlike CommentOption, a bad colour here fails the load instead of
                            // falling back to a default.
                            tmpstring = xmlreader.GetAttribute("color");
                            if (tmpstring == null || tmpstring.Trim().Length == 0)
                            {
                                throw new Exception("お気に入りファイルのフォーマットが不正です。(Code202)");
                            }

                            tmpstring = tmpstring.Trim();
                            if (!utils.DalvoDexUtils.checkColor(tmpstring))
                            {
                                throw new Exception("お気に入りファイルのフォーマットが不正です。(Code203)");
                            }

                            this.graphViewOption.commentGraphColor = tmpstring;

                        }
                        
                        else if (xmlreader.LocalName.Equals("TimeLineGraph"))
                        {
                            if (this.graphViewOption == null)
                            {
                                throw new Exception("お気に入りファイルのフォーマットが不正です。(Code211)");
                            }

                            // view must be a bool string such as "True"; FileSave writes
                            // bool.ToString, which gives "True" or "False".
                            tmpstring = xmlreader.GetAttribute("view");
                            if (tmpstring == null || tmpstring.Trim().Length == 0)
                            {
                                throw new Exception("お気に入りファイルのフォーマットが不正です。(Code212)");
                            }
                            try
                            {
                                this.graphViewOption.isTimeLine = bool.Parse(tmpstring.Trim());
                            }
                            catch
                            {
                                throw new Exception("お気に入りファイルのフォーマットが不正です。(Code213)");
                            }

                            tmpstring = xmlreader.GetAttribute("color");
                            if (tmpstring == null || tmpstring.Trim().Length == 0)
                            {
                                throw new Exception("お気に入りファイルのフォーマットが不正です。(Code214)");
                            }

                            tmpstring = tmpstring.Trim();
                            if (!utils.DalvoDexUtils.checkColor(tmpstring))
                            {
                                throw new Exception("お気に入りファイルのフォーマットが不正です。(Code215)");
                            }

                            this.graphViewOption.timeLineColor = tmpstring;
                        }
                        else if (xmlreader.LocalName.Equals("SumGraph"))
                        {
                            if (this.graphViewOption == null)
                            {
                                throw new Exception("お気に入りファイルのフォーマットが不正です。(Code221)");
                            }

                            tmpstring = xmlreader.GetAttribute("view");
                            if (tmpstring == null || tmpstring.Trim().Length == 0)
                            {
                                throw new Exception("お気に入りファイルのフォーマットが不正です。(Code222)");
                            }
                            try
                            {
                                this.graphViewOption.isSumGraph = bool.Parse(tmpstring.Trim());
                            }
                            catch
                            {
                                throw new Exception("お気に入りファイルのフォーマットが不正です。(Code223)");
                            }

                            tmpstring = xmlreader.GetAttribute("color");
                            if (tmpstring == null || tmpstring.Trim().Length == 0)
                            {
                                throw new Exception("お気に入りファイルのフォーマットが不正です。(Code224)");
                            }

                            tmpstring = tmpstring.Trim();
                            if (!utils.DalvoDexUtils.checkColor(tmpstring))
                            {
                                throw new Exception("お気に入りファイルのフォーマットが不正です。(Code225)");
                            }

                            this.graphViewOption.sumGraphColor = tmpstring;
                        }

                        else if (xmlreader.LocalName.Equals("PlayerOption"))
                        {
                            // Creates playerInfo on first use. Window position and size must be
                            // integers but, unlike graph positions, may be negative.
                            if (this.playerInfo == null)
                            {
                                this.playerInfo = new PlayerInfo();
                            }

                            tmpstring = xmlreader.GetAttribute("left");
                            if (tmpstring == null || tmpstring.Trim().Length == 0)
                            {
                                throw new Exception("お気に入りファイルのフォーマットが不正です。(Code231)");
                            }
                            try
                            {
                                this.playerInfo.left = int.Parse(tmpstring);
                            }
                            catch
                            {
                                throw new Exception("お気に入りファイルのフォーマットが不正です。(Code232)");
                            }

                            tmpstring = xmlreader.GetAttribute("top");
                            if (tmpstring == null || tmpstring.Trim().Length == 0)
                            {
                                throw new Exception("お気に入りファイルのフォーマットが不正です。(Code233)");
                            }
                            try
                            {
                                this.playerInfo.top = int.Parse(tmpstring);
                            }
                            catch
                            {
                                throw new Exception("お気に入りファイルのフォーマットが不正です。(Code234)");
                            }

                            tmpstring = xmlreader.GetAttribute("width");
                            if (tmpstring == null || tmpstring.Trim().Length == 0)
                            {
                                throw new Exception("お気に入りファイルのフォーマットが不正です。(Code235)");
                            }
                            try
                            {
                                this.playerInfo.width = int.Parse(tmpstring);
                            }
                            catch
                            {
                                throw new Exception("お気に入りファイルのフォーマットが不正です。(Code236)");
                            }

                            tmpstring = xmlreader.GetAttribute("height");
                            if (tmpstring == null || tmpstring.Trim().Length == 0)
                            {
                                throw new Exception("お気に入りファイルのフォーマットが不正です。(Code237)");
                            }

                            try
                            {
                                this.playerInfo.height = int.Parse(tmpstring);
                            }
                            catch
                            {
                                throw new Exception("お気に入りファイルのフォーマットが不正です。(Code238)");
                            }
                        }

                        else if (xmlreader.LocalName.Equals("CommentWindow"))
                        {
                            // CommentWindow and MediaPlayerOption fill the playerInfo created by
                            // PlayerOption and fail without it (Code241, Code251).
                            if (this.playerInfo == null)
                            {
                                throw new Exception("お気に入りファイルのフォーマットが不正です。(Code241)");
                            }

                            tmpstring = xmlreader.GetAttribute("width");
                            if (tmpstring == null || tmpstring.Trim().Length == 0)
                            {
                                throw new Exception("お気に入りファイルのフォーマットが不正です。(Code242)");
                            }
                            try
                            {
                                this.playerInfo.rightWidth = int.Parse(tmpstring);
                            }
                            catch
                            {
                                throw new Exception("お気に入りファイルのフォーマットが不正です。(Code243)");
                            }

                            tmpstring = xmlreader.GetAttribute("playTimeWidth");
                            if (tmpstring == null || tmpstring.Trim().Length == 0)
                            {
                                throw new Exception("お気に入りファイルのフォーマットが不正です。(Code244)");
                            }
                            try
                            {
                                this.playerInfo.playTimeWidth = int.Parse(tmpstring);
                            }
                            catch
                            {
                                throw new Exception("お気に入りファイルのフォーマットが不正です。(Code245)");
                            }

                            tmpstring = xmlreader.GetAttribute("dateWidth");
                            if (tmpstring == null || tmpstring.Trim().Length == 0)
                            {
                                throw new Exception("お気に入りファイルのフォーマットが不正です。(Code246)");
                            }
                            try
                            {
                                this.playerInfo.commentDateWidth = int.Parse(tmpstring);
                            }
                            catch
                            {
                                throw new Exception("お気に入りファイルのフォーマットが不正です。(Code247)");
                            }

                            tmpstring = xmlreader.GetAttribute("commentWidth");
                            if (tmpstring == null || tmpstring.Trim().Length == 0)
                            {
                                throw new Exception("お気に入りファイルのフォーマットが不正です。(Code248)");
                            }

                            try
                            {
                                this.playerInfo.commentWidth = int.Parse(tmpstring);
                            }
                            catch
                            {
                                throw new Exception("お気に入りファイルのフォーマットが不正です。(Code249)");
                            }
                        }

                        else if (xmlreader.LocalName.Equals("MediaPlayerOption"))
                        {
                            if (this.playerInfo == null)
                            {
                                throw new Exception("お気に入りファイルのフォーマットが不正です。(Code251)");
                            }

                            tmpstring = xmlreader.GetAttribute("volume");
                            if (tmpstring == null || tmpstring.Trim().Length == 0)
                            {
                                throw new Exception("お気に入りファイルのフォーマットが不正です。(Code252)");
                            }
                            try
                            {
                                this.playerInfo.volume = int.Parse(tmpstring);
                            }
                            catch
                            {
                                throw new Exception("お気に入りファイルのフォーマットが不正です。(Code253)");
                            }
                        }

                        else if (xmlreader.LocalName.Equals("PenaltyOut"))
                        {
                            // PenaltyOut is written only when the flag is true; when the element
                            // is absent the flag keeps its current value.
                            tmpstring = xmlreader.GetAttribute("used");
                            if (tmpstring == null || tmpstring.Trim().Length == 0)
                            {
                                throw new Exception("お気に入りファイルのフォーマットが不正です。(Code261)");
                            }
                            try
                            {
                                this.isPenaltyOutUsed = bool.Parse(tmpstring);
                            }
                            catch
                            {
                                throw new Exception("お気に入りファイルのフォーマットが不正です。(Code262)");
                            }
                        }

                        //終了タグ
                        if (xmlreader.IsEmptyElement)
                        {
                            if (xmlreader.LocalName.Equals("Comment"))
                            {
                                commentUrlInfo = null;
                                realiveHistory = null;
                            }
                            else if (xmlreader.LocalName.Equals("Media"))
                            {
                                blockMedia = false;
                            }
                            else if (xmlreader.LocalName.Equals("Option"))
                            {
                                blockOption = false;
                            }
                            else if (xmlreader.LocalName.Equals("CommentList"))
                            {
                                blockCommentList = false;
                            }
                            else if (xmlreader.LocalName.Equals("FileList"))
                            {
                                blockFile = false;
                            }
                            else if (xmlreader.LocalName.Equals("NGList"))
                            {
                                listNGInfo = false;
                            }
                        }
                    }
                    else if (xmlreader.NodeType == XmlNodeType.EndElement)
                    {
                        if (xmlreader.LocalName.Equals("Media"))
                        {
                            // Ending Media drops the chapter list, so Chapter elements after it
                            // have no list to join.
                            trackInfo = null;
                            blockMedia = false;
                        }
                        else if (xmlreader.LocalName.Equals("Option"))
                        {
                            blockOption = false;
                        }
                        else if (xmlreader.LocalName.Equals("CommentList"))
                        {
                            blockCommentList = false;
                        }
                        else if (xmlreader.LocalName.Equals("Comment"))
                        {
                            // Closing a Comment ends the scope for CommentShift and for all
                            // realive child elements.
                            commentUrlInfo = null;
                            realiveHistory = null;
                        }
                        else if (xmlreader.LocalName.Equals("RealiveHistory"))
                        {
                            // realiveInfo is attached again (it was already attached at the start)
                            // and then cleared, so Realive, LiveMedia and the live-source elements
                            // are rejected outside RealiveHistory.
                            realiveHistory.realiveInfo = realiveInfo;
                            realiveInfo = null;
                        }
                        else if (xmlreader.LocalName.Equals("LiveMedia"))
                        {
                            useLiveMedia = false;
                        }
                        else if (xmlreader.LocalName.Equals("FileList"))
                        {
                            blockFile = false;
                        }
                        else if (xmlreader.LocalName.Equals("NGList"))
                        {
                            listNGInfo = false;
                        }
                    }
                }

                // Reached only when every element was accepted. On failure, isLoad is not set, but
                // portalList may already hold some of the entries read so far.
                this.isLoad = true;
                this.isLoadError = false;
            }
            catch (Exception e)
            {
                // The message carries the exception's text as the cause; the same exception object
                // is then rethrown to the caller.
                ErrorInfo.Instance.setErrorInfo(12,
                    "お気に入りファイルの読み込みでエラーが発生しました。（原因：" + e.Message + ")");
                this.isLoadError = true;
                throw e;
            }
            finally
            {
                if (xmlreader != null)
                {
                    // The reader is closed whether the load succeeded or failed, which releases
                    // the file.
                    xmlreader.Close();
                }
            }
        }
        #region ファイル保存

        /// <summary>
        /// Saves under a name derived from favoriteId: favoritePath "C:\fav" with id "f01" gives
        /// "C:\fav\f01.xml". When that differs from the earlier name, the old file is deleted
        /// afterwards and isFavoriteFileChange is set for saveFolder.
        /// </summary>
        public void saveToFile(string favoritePath)
        {
            ErrorInfo.Instance.ClearError();

            string oldFileName = this.favoriteFileName;

            this.favoriteFileName = favoritePath + "\\" + this.favoriteId + ".xml";

            string fname = "お気に入りファイル";
            try
            {
                // FileSave is passed as the delegate that writes the content.
                player.utils.SaveFileUtils.saveToFile(fname, this.favoriteFileName,
                    new player.utils.SaveFileUtils.FileSaveDelegate(this.FileSave));
            }
            catch (Exception e)
            {
                // On failure the earlier file name is put back before rethrowing, so the object
                // still points at its last good file and nothing is deleted.
                this.favoriteFileName = oldFileName;
                throw e;
            }

            // The old file is deleted only after the new one was written; with a null old name, as
            // for clones and new items, nothing is deleted.
            if (oldFileName != null && !oldFileName.Equals(this.favoriteFileName))
            {
                File.Delete(oldFileName);
                isFavoriteFileChange = true;
            }
        }

        /// <summary>
        /// Rewrites the file under its current favoriteFileName without renaming it, so temporary
        /// items opened from a file are saved in place.
        /// </summary>
        public void saveToTmpFile()
        {
            ErrorInfo.Instance.ClearError();

            string fname = "新規作成ファイル";
            
            player.utils.SaveFileUtils.saveToFile(fname, this.favoriteFileName,
                new player.utils.SaveFileUtils.FileSaveDelegate(this.FileSave));
        }

        /// <summary>
        /// Writes the whole favorite as indented UTF-8 XML in the order Media, Option, NGList,
        /// PenaltyOut, CommentList. This order matches loadFromFile's rules, for example
        /// CommentOption inside Option and the top-level NGList outside any Comment.
        /// </summary>
        public void FileSave(string stFileName)
        {
            XmlTextWriter xtw = null;
            try
            {

                xtw = new XmlTextWriter(stFileName, Encoding.UTF8);
                xtw.Formatting = Formatting.Indented;

                // Writes the XML declaration, with standalone set to yes, as the first node;
                // loadFromFile skips that node with its first Read.
                xtw.WriteStartDocument(true);

                //書き込み
                //<Bookmark>
                xtw.WriteStartElement("Bookmark");

                xtw.WriteAttributeString("version", file_version);

                // Temporary items carry no id, which matches loadFromFile skipping the id check
                // for them.
                if (!this.isTmp)
                {
                  xtw.WriteAttributeString("id", this.favoriteId);
                }

                xtw.WriteAttributeString("name", this.favoriteName);

                if(this.registerDate.Ticks > 0)
                {
                    xtw.WriteAttributeString("registerDate", player.utils.DateTimeUtils.
                        getUnixTime(registerDate).ToString());
                }
                //--media
                xtw.WriteStartElement("Media");

                // playMediaInfo must be set. Media types other than movie and DVD write a Media
                // element with no type, which loadFromFile reads as a movie missing its filename
                // and rejects with Code005.
                switch (this.playMediaInfo.mediaType)
                {
                    case PlayerMediaType.movie:
                        xtw.WriteAttributeString("type", media_movie.ToString());
                        xtw.WriteAttributeString("filename", this.playMediaInfo.fileName);
                            break;

                    case PlayerMediaType.dvd:
                        xtw.WriteAttributeString("type", media_dvd.ToString());
                        xtw.WriteAttributeString("dvddrive", this.playMediaInfo.DVDDrive);

                        //トラック
                        for (int i = 0; i < this.playMediaInfo.trackList.Count; i++)
                        {
                            TrackInfo tr = this.playMediaInfo.trackList[i];
                            xtw.WriteStartElement("Chapter");
                            xtw.WriteAttributeString("name", tr.TrackName);
                            xtw.WriteAttributeString(comment_url, tr.SourceURL);
                            // Written as "yes" or "no"; the reader treats anything but "yes" as
                            // false.
                            if (tr.commentTarget)
                            {
                                xtw.WriteAttributeString("target", "yes");
                            }
                            else
                            {
                                xtw.WriteAttributeString("target", "no");
                            }
                            xtw.WriteEndElement();
                        }
                            break;
                }
                        //</Media>
                        xtw.WriteEndElement();


                //--Option
                //<Option>
                xtw.WriteStartElement("Option");

                // PlayerOption and its children are written only when playerInfo exists;
                // CommentWindow and MediaPlayerOption are nested inside it.
                if (this.playerInfo != null)
                {
                    xtw.WriteStartElement("PlayerOption");
                    xtw.WriteAttributeString("left", this.playerInfo.left.ToString());
                    xtw.WriteAttributeString("top", this.playerInfo.top.ToString());
                    xtw.WriteAttributeString("width", this.playerInfo.width.ToString());
                    xtw.WriteAttributeString("height", this.playerInfo.height.ToString());

                    xtw.WriteStartElement("CommentWindow");
                    xtw.WriteAttributeString("width", this.playerInfo.rightWidth.ToString());
                    xtw.WriteAttributeString("playTimeWidth", this.playerInfo.playTimeWidth.ToString());
                    xtw.WriteAttributeString("dateWidth", this.playerInfo.commentDateWidth.ToString());
                    xtw.WriteAttributeString("commentWidth", this.playerInfo.commentWidth.ToString());
                    xtw.WriteEndElement();

                    xtw.WriteStartElement("MediaPlayerOption");
                    xtw.WriteAttributeString("volume", this.playerInfo.volume.ToString());
                    xtw.WriteEndElement();

                    xtw.WriteEndElement();
                }

                xtw.WriteStartElement("CommentOption");
                xtw.WriteAttributeString("color", this.commentColor);
                xtw.WriteAttributeString("shadow", this.commentShadow.ToString());
                xtw.WriteEndElement();

                /* コメント推移 */
                if (this.graphViewOption != null)
                {
                    xtw.WriteStartElement("GraphViewOption");

                    if(this.graphViewIniInfo != null)
                    {
                        xtw.WriteStartElement("GraphViewPosition");
                        xtw.WriteAttributeString("left", this.graphViewIniInfo.left.ToString());
                        xtw.WriteAttributeString("top", this.graphViewIniInfo.top.ToString());
                        xtw.WriteAttributeString("width", this.graphViewIniInfo.width.ToString());
                        xtw.WriteAttributeString("height", this.graphViewIniInfo.height.ToString());
                        if(this.graphViewIniInfo.graphImageDirectory != null && 
                            this.graphViewIniInfo.graphImageDirectory.Length > 0)
                        {
                            xtw.WriteAttributeString("initpath", this.graphViewIniInfo.graphImageDirectory);
                        }
                        xtw.WriteEndElement();
                    }

                    xtw.WriteStartElement("CommentGraph");
                    xtw.WriteAttributeString("color", this.graphViewOption.commentGraphColor);
                    xtw.WriteEndElement();

                    xtw.WriteStartElement("TimeLineGraph");
                    xtw.WriteAttributeString("view", this.graphViewOption.isTimeLine.ToString());
                    xtw.WriteAttributeString("color", this.graphViewOption.timeLineColor);
                    xtw.WriteEndElement();

                    xtw.WriteStartElement("SumGraph");
                    xtw.WriteAttributeString("view", this.graphViewOption.isSumGraph.ToString());
                    xtw.WriteAttributeString("color", this.graphViewOption.sumGraphColor);
                    xtw.WriteEndElement();

                    xtw.WriteEndElement();

                }

                xtw.WriteEndElement();

                // The favorite's NGList sits at the top level, so on reload realiveHistory is null
                // and the filters go to this.ngList; an empty list is still written as an empty
                // element.
                xtw.WriteStartElement("NGList");
                foreach(NGInfo info in this.ngList.itemlist)
                {
                    xtw.WriteStartElement("NGInfo");
                    switch(info.ngType)
                    {
                        case NGInfoType.comment:
                            xtw.WriteAttributeString("type", "comment");
                            break;
                        case NGInfoType.id :
                            xtw.WriteAttributeString("type", "id");
                            break;
                    }
                    xtw.WriteAttributeString("text", info.text);
                    xtw.WriteAttributeString("regexp", info.isRegExp.ToString());
                    xtw.WriteEndElement();
                }
                xtw.WriteEndElement();

                // Written only when true, because the reader leaves the flag unchanged when the
                // element is absent.
                if (this.isPenaltyOutUsed)
                {
                    xtw.WriteStartElement("PenaltyOut");
                    xtw.WriteAttributeString("used", this.isPenaltyOutUsed.ToString());
                    xtw.WriteEndElement();
                }

                xtw.WriteStartElement("CommentList");
                for (int i = 0; i < this.portalList.Count; i++)
                {
                   saveCommentUrlInfo(this.portalList[i], xtw);
                }

                xtw.WriteEndElement();

                //</Bookmark>
                xtw.WriteEndElement();
            }

            finally
            {
                if (xtw != null)
                {
                    xtw.Flush();
                    // Flushing and closing in finally ends the file on exceptions too, though the
                    // content may then be incomplete.
                    xtw.Close();
                }
            }
        }

        /// <summary>
        /// Writes one Comment element with its type-specific attributes. For a realive source it
        /// nests a RealiveHistory subtree, and any CommentShift elements follow at the end, in the
        /// layout loadFromFile expects.
        /// </summary>
        public void saveCommentUrlInfo(CommentUrlInfo commentUrlInfo, XmlTextWriter writer)
        {
            writer.WriteStartElement("Comment");

            switch (commentUrlInfo.commentMediaType)
            {
                case CommentMediaType.commentUrl:
                    writer.WriteAttributeString("type", comment_url);
                    writer.WriteAttributeString("commenturl", commentUrlInfo.commentUrl);
                    break;
                case CommentMediaType.realiveHistory:
                    writer.WriteAttributeString("type", comment_realive);
                    writer.WriteAttributeString("historyid", commentUrlInfo.realiveHistory.historyId);
                    break;
                case CommentMediaType.localFile:
                    writer.WriteAttributeString("type", comment_localFile);
                    switch (commentUrlInfo.commentFileType)
                    {
                        case CommentFileType.nico:
                            writer.WriteAttributeString("filetype", filetype_nico);
                            break;
                        case CommentFileType.himawari:
                            writer.WriteAttributeString("filetype", filetype_himawari);
                            break;
                        case CommentFileType.momo:
                            writer.WriteAttributeString("filetype", filetype_momo);
                            break;
                        case CommentFileType.nosub :
                            writer.WriteAttributeString("filetype", filetype_nosub);
                            break;
                    }
                    writer.WriteAttributeString("filepath", commentUrlInfo.commentFilePath);
                    break;
            }

            // commentcount is always written, so reading it back does not fall back to 1000.
            writer.WriteAttributeString("commentcount", commentUrlInfo.commentCount.ToString());

            // The range pair is written only when enabled; the reader requires postEnd whenever
            // postStart is present.
            if (commentUrlInfo.isPostCommentRange)
            {
                writer.WriteAttributeString("postStart", commentUrlInfo.postCommentRange.startTime.ToString());
                writer.WriteAttributeString("postEnd", commentUrlInfo.postCommentRange.endTime.ToString());
            }

            if (commentUrlInfo.commentMediaType == CommentMediaType.realiveHistory)
            {

                RealiveHistory realiveHistory = commentUrlInfo.realiveHistory;
                RealiveInfo rInfo = realiveHistory.realiveInfo;

                // RealiveHistory holds Realive, LiveMedia, Live, FileList and the optional NGList,
                // in that order; the reader relies on RealiveHistory coming first so that FileList
                // can see the live source.
                writer.WriteStartElement("RealiveHistory");
                writer.WriteAttributeString("id", rInfo.Id);
                writer.WriteAttributeString("name", rInfo.RealiveName);

                switch (rInfo.realiveType)
                {
                    case RealiveType.normal:
                        writer.WriteAttributeString("type", "normal");
                        break;
                    case RealiveType.tcnote:
                        writer.WriteAttributeString("type", "tcnote");
                        writer.WriteAttributeString("tcnoteid", rInfo.tcNoteId);
                        break;
                }


                //予約情報
                writer.WriteStartElement("Realive");
                writer.WriteAttributeString("setdate", rInfo.appInfo.liveDateFlag.ToString());
                // Dates use the custom pattern "yyyy/MM/dd HH:mm:ss"; in .NET, "/" in a custom
                // format becomes the current culture's date separator, and the reader parses with
                // the current culture.
                writer.WriteAttributeString("date", rInfo.appInfo.liveDate.ToString("yyyy/MM/dd HH:mm:ss"));
                writer.WriteAttributeString("isEndDate", rInfo.appInfo.isEndDate.ToString());
                if(rInfo.appInfo.isEndDate)
                {
                    writer.WriteAttributeString("endDate", rInfo.appInfo.endDate.ToString("yyyy/MM/dd HH:mm:ss"));
                }
                writer.WriteEndElement();

                //放送情報
                writer.WriteStartElement("LiveMedia");
                // LiveMedia carries the source kind, and its single child element carries the
                // details for that kind; the reader requires the child to sit inside LiveMedia.
                switch (rInfo.liveMedia.media)
                {
                    case LiveMediaEnum.live2ch:
                        writer.WriteAttributeString("type", "2ch");
                        switch (rInfo.liveMedia.boardType)
                        {
                            case Quarivex.lib.lib2ch.Board2chType.net:
                                writer.WriteAttributeString("boardtype", "net");
                                break;
                            case Quarivex.lib.lib2ch.Board2chType.open:
                                writer.WriteAttributeString("boardtype", "open");
                                break;
                            case Quarivex.lib.lib2ch.Board2chType.sc:
                                writer.WriteAttributeString("boardtype", "sc");
                                break;
                        }
                        writer.WriteStartElement("Live2ch");
                        writer.WriteAttributeString("regexp", rInfo.liveMedia.useRegExp.ToString());
                        writer.WriteAttributeString("threadname", rInfo.liveMedia.thread);
                        writer.WriteAttributeString("boardname", rInfo.liveMedia.boardInfo.boardName);
                        writer.WriteAttributeString("boardurl", rInfo.liveMedia.boardInfo.boardUrl);
                        writer.WriteEndElement();
                        break;

                    case LiveMediaEnum.twitter:
                        writer.WriteAttributeString("type", "twitter");
                        writer.WriteStartElement("Twitter");
                        writer.WriteAttributeString("hash", rInfo.liveMedia.HashTag);
                        writer.WriteEndElement();
                        break;

                    case LiveMediaEnum.liveNico:
                        writer.WriteAttributeString("type", "nicojk");
                        writer.WriteStartElement("Niconico");
                        // The Niconico element's own type attribute (tv, radio or bs) picks the
                        // channel-list class on reload, and radikoId is written only for radio.
                        switch (rInfo.liveMedia.channelListInfo.channelType)
                        {
                            case overlay.NicoLiveAPI.NicoChannelType.tv:
                                writer.WriteAttributeString("type", "tv");
                                break;
                            case overlay.NicoLiveAPI.NicoChannelType.radio:
                                writer.WriteAttributeString("type", "radio");
                                writer.WriteAttributeString("radikoId", 
                                    ((overlay.NicoLiveAPI.NicoRadioChannelListInfo)rInfo.liveMedia.channelListInfo).radikoId);
                                break;
                            case overlay.NicoLiveAPI.NicoChannelType.bs:
                                writer.WriteAttributeString("type", "bs");
                                break;
                        }
                        writer.WriteAttributeString("id", rInfo.liveMedia.channelListInfo.channelId.ToString());
                        writer.WriteAttributeString("no", rInfo.liveMedia.channelListInfo.no.ToString());
                        writer.WriteAttributeString("name", rInfo.liveMedia.channelListInfo.channelName);
                        writer.WriteAttributeString("videoId", rInfo.liveMedia.channelListInfo.videoId);
                        writer.WriteEndElement();
                        break;
                }
                writer.WriteEndElement();

                writer.WriteStartElement("Live");
                writer.WriteAttributeString("start",
                    realiveHistory.startDate.ToString("yyyy/MM/dd HH:mm:ss"));
                writer.WriteAttributeString("end",
                    realiveHistory.endDate.ToString("yyyy/MM/dd HH:mm:ss"));
                writer.WriteEndElement();

                writer.WriteStartElement("FileList");
                // count is informational; loadFromFile takes the list from the File elements and
                // does not read this attribute.
                writer.WriteAttributeString("count", realiveHistory.fileList.Count.ToString());
                // A null fileType is defaulted by live source (dat for live2ch, xml otherwise) and
                // stored back on the history, so saving changes the object.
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

                // File indexes start at 1 and follow list order, which makes the reader append
                // each entry in turn.
                int count = 1;
                foreach (string url in realiveHistory.fileList)
                {
                    writer.WriteStartElement("File");
                    writer.WriteAttributeString("index", count.ToString());
                    writer.WriteAttributeString("name", url);
                    writer.WriteEndElement();
                    count++;
                }
                writer.WriteEndElement();
                
                // The history's NG filters are written only when some exist; an empty list
                // produces no NGList element.
                if(realiveHistory.ngList.Count > 0)
                {
                    writer.WriteStartElement("NGList");
                    foreach(NGInfo info in realiveHistory.ngList)
                    {
                        writer.WriteStartElement("NGInfo");
                        switch(info.ngType)
                        {
                            case NGInfoType.id :
                                writer.WriteAttributeString("type", "id");
                                break;
                            case NGInfoType.comment:
                                writer.WriteAttributeString("type", "comment");
                                break;
                        }
                        writer.WriteAttributeString("text", info.text);
                        writer.WriteAttributeString("regexp", info.isRegExp.ToString());
                        writer.WriteEndElement();
                    }
                    writer.WriteEndElement();
                }

                writer.WriteEndElement();
            }


            //コメント時差情報
            for (int i = 0; i < commentUrlInfo.commentShiftList.Count; i++)
            {
                CommentShiftInfo csInfo = commentUrlInfo.commentShiftList[i];
                writer.WriteStartElement("CommentShift");
               
                writer.WriteAttributeString("position", csInfo.targetPosition.ToString());
                switch (csInfo.mode)
                {
                    case CommentShiftMode.noShift:
                        writer.WriteAttributeString("mode", "none");
                        break;
                    case CommentShiftMode.prevShift:
                        writer.WriteAttributeString("mode", "prev");
                        writer.WriteAttributeString("shift", csInfo.shift.ToString());
                        break;
                    case CommentShiftMode.backShift:
                        writer.WriteAttributeString("mode", "back");
                        writer.WriteAttributeString("shift", csInfo.shift.ToString());
                        break;
                    case CommentShiftMode.setTime:
                        writer.WriteAttributeString("mode", "set");
                        writer.WriteAttributeString("viewpos", csInfo.viewPos.ToString());
                        break;
                }

                writer.WriteEndElement();
            }

            writer.WriteEndElement();
        }

        #endregion

        /// <summary>
        /// Loads every not-yet-loaded favorite in the subtree, depth-first in list order. An
        /// exception from one file stops the walk and reaches the caller, leaving later items
        /// unloaded.
        /// </summary>
        public void loadFolder()
        {
            foreach (FavoriteInfo f in this.favorList)
            {
                switch (f.favoriteType)
                {
                    case FavoriteType.favorite:
                        if (!f.isLoad) {
                            f.loadFromFile();
                        }
                        break;

                    case FavoriteType.folder:
                        f.loadFolder();
                        break;
                }
            }
        }

        /// <summary>
        /// Saves every favorite in the subtree, loaded or not, and returns true if any file was
        /// renamed anywhere below. Each item's flag is cleared as it is counted, and an exception
        /// stops the walk.
        /// </summary>
        public bool saveFolder(string favoritePath)
        {
            bool change = false;
            foreach (FavoriteInfo f in this.favorList)
            {
                switch (f.favoriteType)
                {
                    case FavoriteType.favorite:
                        f.saveToFile(favoritePath);

                        if (f.isFavoriteFileChange)
                        {
                            change = true;
                            f.isFavoriteFileChange = false; 
                        }
                        break;

                    case FavoriteType.folder:
                        if(f.saveFolder(favoritePath))
                        {
                            change = true;
                        }
                        break;
                }
            }

            return change;
        }

        #region 親フォルダの認識

        /// <summary>
        /// True when favoriteInfo is this node or any ancestor, found by following parent links.
        /// Example: root R &gt; folder A &gt; folder B gives B.isParentFolder(A) true and
        /// A.isParentFolder(B) false.
        /// </summary>
        public bool isParentFolder(FavoriteInfo favoriteInfo)
        {
            bool match = false;
            if (this == favoriteInfo)
            {
                return true;
            }
            else if (parent != null)
            {
                return parent.isParentFolder(favoriteInfo);
            }

            return match;
        }
        #endregion
    }
}
