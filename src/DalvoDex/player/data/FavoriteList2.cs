/*
 * Reads and writes a tree of favorites and folders as bookmark.xml inside a favorites directory.
 * Saving goes through SaveFileUtils.saveToFile with FileSave as the writer. FileSave walks
 * itemlist and, through the recursive SaveChild, emits nested Folder and Bookmark elements under a
 * versioned BookmarkList root. loadFromFile clears itemlist and rebuilds the same tree using a
 * stack of target lists and a stack of open folders, and it links each item to its enclosing
 * folder through parent. oldImport walks the loaded tree and saves each favorite on its own, and
 * deleteFile removes bookmark.xml from the given directory.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using System.IO;
using System.Windows.Forms;
using System.Xml;
using DalvoDex.player.utils;

namespace DalvoDex.player.data
{
    /// <summary>
    /// お気に入りファイル操作クラス
    /// </summary>
    public class FavoriteList2 : FavoriteList
    {
        /// <summary>バージョン情報</summary>
        private const string file_version = "6.0";

        /// <summary>
        /// ファイルへ保存
        /// </summary>
        public override void saveToFile()
        {
            // Clears the shared ErrorInfo before saving so a previous failure is not carried into
            // this save.
            ErrorInfo.Instance.ClearError();

            // The directory comes from the global option settings and the file name is fixed, so a
            // favoritePath of D:\data gives D:\data\bookmark.xml.
            string filePath = DalvoDexControl.getInstance().optionInfo.favoritePath + "\\bookmark.xml";
            string saveDialogTitle = "お気に入りファイル";

            // FileSave is passed as the callback that writes the XML to the path.
            SaveFileUtils.saveToFile(saveDialogTitle, filePath, FileSave);
        }

        /// <summary>
        /// ファイルへ保存
        /// </summary>
        public void saveToFile(string favoritePath)
        {
            ErrorInfo.Instance.ClearError();

            // This matches the parameterless overload, except that the directory comes from the
            // caller rather than from the option settings.
            string filePath = favoritePath + "\\bookmark.xml";
            string saveDialogTitle = "お気に入りファイル";

            SaveFileUtils.saveToFile(saveDialogTitle, filePath, FileSave);
        }

        /// <summary>
        /// ファイルへ保存
        /// </summary>
        internal override void FileSave(string stFileName)
        {
            // Declared outside the try so the finally block can flush and close whatever writer
            // was opened, even when writing an element throws.
            XmlTextWriter writer = null;
            try
            {
                int i;
                FavoriteInfo favorInfo;
                // The encoding is set to UTF-8 explicitly, and this constructor overwrites any
                // existing file at stFileName rather than appending to it.
                writer = new XmlTextWriter(stFileName, Encoding.UTF8);
                writer.Formatting = Formatting.Indented;
                // WriteStartDocument(true) emits the XML declaration marked standalone, and
                // loadFromFile steps past this leading node with its first Read before its loop.
                writer.WriteStartDocument(true);
                writer.WriteStartElement("BookmarkList");
                // loadFromFile compares this version attribute against newformat_version.
                // file_version is 6.0, which is not below the threshold 6, so files saved here are
                // read back in full.
                writer.WriteAttributeString("version", file_version);

                // Only top-level entries are iterated here, because SaveChild recurses into
                // folders itself.
                for (i = 0; i < itemlist.Count; i++)
                {
                    favorInfo = itemlist[i];
                    SaveChild(favorInfo, writer);
                }

                // Closes BookmarkList. An empty itemlist still produces a root element carrying
                // only the version attribute.
                writer.WriteEndElement();
            }
            finally
            {
                if (writer != null)
                {
                    // Flush before Close pushes any buffered output to the file. If the body
                    // threw, the partly written file is still closed.
                    writer.Flush();
                    writer.Close();
                }
            }
        }

        /// <summary>
        /// 子ファイルへ保存
        /// </summary>
        private void SaveChild(FavoriteInfo favorInfo, XmlTextWriter writer)
        {
            DateTime registerDate;
            // An entry whose type is neither favorite nor folder writes nothing and is left out of
            // the file.
            if (favorInfo.favoriteType == FavoriteType.favorite)
            {
                writer.WriteStartElement("Bookmark");
                // loadFromFile requires id, name and filename on every Bookmark and throws when
                // any one of them is absent.
                writer.WriteAttributeString("id", favorInfo.favoriteId);
                writer.WriteAttributeString("name", favorInfo.favoriteName);
                writer.WriteAttributeString("filename", favorInfo.favoriteFileName);
                registerDate = favorInfo.registerDate;

                // Ticks of 0 is the default DateTime value of an unset date, so such a date is
                // left out instead of being written as the minimum value.
                if (registerDate.Ticks > 0)
                {
                    // Uses the same fixed pattern and invariant culture that loadFromFile parses
                    // with ParseExact, so the two sides agree regardless of machine culture.
                    writer.WriteAttributeString("registerDate", favorInfo.registerDate.ToString("yyyy-MM-dd HH:mm:ss", DateTimeFormatInfo.InvariantInfo));
                }

                writer.WriteEndElement();
                // Resets the favorite's change flag once its element has been written.
                favorInfo.isFavoriteFileChange = false;
            }
            else if (favorInfo.favoriteType == FavoriteType.folder)
            {
                writer.WriteStartElement("Folder");
                // A folder carries only a name attribute. Its children are written as nested
                // elements in favorList order, to any depth.
                writer.WriteAttributeString("name", favorInfo.folderName);

                foreach (FavoriteInfo favorInfo2 in favorInfo.favorList)
                {
                    SaveChild(favorInfo2, writer);
                }

                // For a folder with no children, XmlTextWriter closes the element in short form.
                // loadFromFile handles that form through its IsEmptyElement branch.
                writer.WriteEndElement();
            }
        }


        /// <summary>
        /// Replaces itemlist with the tree read from bookmark.xml in favoritePath, or in the
        /// startup directory when favoritePath is null. workList is the list that new items go
        /// into, and workListList is the stack of those lists with itemlist at the bottom.
        /// folderList is the stack of currently open folders, used to set parent links.
        /// </summary>
        public void loadFromFile(string favoritePath)
        {
            string stVersion = "";
            string stFolderName = "";
            string stBookmarkName = "";
            string stBookmarkFilename = "";

            string strStDate;
            string stId = null;
            FavoriteInfo favorInfo = null;

            List<FavoriteInfo> workList = null;
            List<FavoriteInfo> folderList = new List<FavoriteInfo>();
            List<List<FavoriteInfo>> workListList = new List<List<FavoriteInfo>>();

            XmlTextReader reader = null;
            ErrorInfo.Instance.ClearError();
            // itemlist is emptied before reading, so a missing file, a missing directory or an
            // old-version file all leave an empty list rather than the previous contents.
            itemlist.Clear();

            try
            {
                string streamFileName = null;

                if (favoritePath != null)
                {
                    streamFileName = favoritePath + "\\bookmark.xml";
                }
                else
                {
                    // A null path falls back to the application's startup directory.
                    streamFileName = DalvoDexUtils.getStartupPath() + "\\bookmark.xml";
                }
                
                reader = new XmlTextReader(streamFileName);
                // A null XmlResolver keeps the reader from resolving external resources, such as a
                // DTD, that the file refers to.
                reader.XmlResolver = null;
                // This first Read sits outside the loop and steps past the leading XML declaration
                // that FileSave writes.
                reader.Read();

                // The root list is both the current target and the bottom of the stack, so closing
                // a top-level folder makes workList itemlist again.
                workList = itemlist;
                workListList.Add(itemlist);

                while (reader.Read())
                {
                    if (reader.NodeType == XmlNodeType.Element)
                    {
                        if (reader.LocalName.Equals("BookmarkList"))
                        {
                            stVersion = reader.GetAttribute("version");
                            try
                            {
                                // The "6.0" written by FileSave is read with the invariant
                                // culture, whatever the machine's decimal separator.
                                fileVersion = decimal.Parse(stVersion, CultureInfo.InvariantCulture);
                            }
                            catch
                            {
                                // A missing version attribute (GetAttribute returns null) or a
                                // non-numeric one fails the whole load with Code000 through the
                                // outer catch.
                                throw new Exception("お気に入りファイルのフォーマットが不正です。(Code000)");
                            }

                            // Files older than newformat_version are not read any further. For
                            // "5.0", 5 < 6, so the method returns with itemlist still empty, while
                            // "6.0" continues; the finally block still closes the reader.
                            if (fileVersion < newformat_version)
                            {
                                return;
                            }
                        }
                        else if (reader.LocalName.Equals("Folder"))
                        {
                            stFolderName = reader.GetAttribute("name");
                            // Opening a Folder adds it to the current list and then makes its
                            // favorList the target, so the following elements nest inside it until
                            // its end tag.
                            favorInfo = new FavoriteInfo(this, stFolderName);
                            workList.Add(favorInfo);
                            workList = favorInfo.favorList;
                            workListList.Add(favorInfo.favorList);

                            // parent 設定
                            if (folderList.Count >= 1)
                            {
                                // The innermost open folder, the last one in folderList, becomes
                                // the parent. Top-level items keep parent unset.
                                FavoriteInfo parentFavorInfo = folderList[folderList.Count - 1];
                                favorInfo.parent = parentFavorInfo;
                            }

                            // The folder is pushed after the parent lookup, so it never becomes
                            // its own parent.
                            folderList.Add(favorInfo);
                        }
                        else if (reader.LocalName.Equals("Bookmark"))
                        {
                            // Id
                            stId = reader.GetAttribute("id");

                            if (stId == null)
                            {
                                // A Bookmark without an id aborts the load with Code001.
                                throw new Exception("お気に入りファイルのフォーマットが不正です。(Code001)");
                            }

                            // An id for which isFavoriteIdCheck returns true is rejected with
                            // Code002, and the load fails.
                            if (isFavoriteIdCheck(stId))
                            {
                                throw new Exception("お気に入りファイルのフォーマットが不正です。(Code002)");
                            }

                            // name属性
                            stBookmarkName = reader.GetAttribute("name");

                            // Only a missing attribute is rejected here, so a name present with an
                            // empty value passes. The filename check below follows the same rule
                            // with Code004.
                            if (stBookmarkName == null)
                            {
                                throw new Exception("お気に入りファイルのフォーマットが不正です。(Code003)");
                            }

                            // filename属性
                            stBookmarkFilename = reader.GetAttribute("filename");

                            if (stBookmarkFilename == null)
                            {
                                throw new Exception("お気に入りファイルのフォーマットが不正です。(Code004)");
                            }

                            // The favorite is built from name and filename, and the id read from
                            // the file is assigned after construction.
                            favorInfo = new FavoriteInfo(this, stBookmarkName, stBookmarkFilename);
                            favorInfo.favoriteId = stId;

                            // register属性
                            strStDate = reader.GetAttribute("registerDate");

                            // registerDate is optional. If it is absent or empty, the favorite's
                            // date stays as the constructor left it.
                            if (strStDate != null)
                            {
                                if (strStDate.Length > 0)
                                {
                                    try
                                    {
                                        // Only the exact pattern that FileSave writes is accepted.
                                        // Any other layout, such as one using slashes, fails the
                                        // load with Code005.
                                        favorInfo.registerDate = DateTime.ParseExact(strStDate, "yyyy-MM-dd HH:mm:ss", DateTimeFormatInfo.InvariantInfo, DateTimeStyles.None);
                                    }
                                    catch
                                    {
                                        throw new Exception("お気に入りファイルのフォーマットが不正です。(Code005)");
                                    }
                                }
                            }

                            // The bookmark goes into whichever list is current: itemlist at top
                            // level, or the open folder's favorList.
                            workList.Add(favorInfo);

                            // parent 設定
                            if (folderList.Count >= 1)
                            {
                                FavoriteInfo parentFavorInfo = folderList[folderList.Count - 1];
                                favorInfo.parent = parentFavorInfo;
                            }
                        }

                        // A self-closing Folder produces no EndElement node, so its stacks are
                        // popped here, right after they were pushed. Without this step, later
                        // items would land inside the empty folder.
                        if (reader.IsEmptyElement && reader.LocalName.Equals("Folder"))
                        {
                            // List.Remove drops the first occurrence by reference, which here is
                            // the folder's own list that was just pushed.
                            workListList.Remove(workList);

                            if (workListList.Count > 0)
                            {
                                workList = workListList[workListList.Count - 1];
                            }

                            folderList.RemoveAt(folderList.Count - 1);
                        }
                    }
                    else if (reader.NodeType == XmlNodeType.EndElement && reader.LocalName.Equals("Folder"))
                    {
                        // Closing a Folder pops both stacks, so the enclosing folder's list, or
                        // itemlist at top level, becomes the target again.
                        workListList.Remove(workList);

                        if (workListList.Count > 0)
                        {
                            workList = workListList[workListList.Count - 1];
                        }

                        folderList.RemoveAt(folderList.Count - 1);
                    }
                }
            }
            catch (FileNotFoundException)
            {
            }
            catch (DirectoryNotFoundException)
            {
            }
            catch (Exception ex)
            {
                // A missing file or directory has already been swallowed by the catches above,
                // leaving an empty list. Any other failure, including the coded format errors, is
                // recorded in ErrorInfo under 12 and rethrown with the cause's message appended.
                ErrorInfo.Instance.setErrorInfo(12, "お気に入りファイルの読み込みでエラーが発生しました。（原因：" + ex.Message + ")");
                throw new Exception("お気に入りファイルの読み込みでエラーが発生しました。（原因：" + ex.Message + ")");
            }
            finally
            {
                if (reader != null)
                {
                    // Closing in finally covers both the early return for old versions and every
                    // error path.
                    reader.Close();
                }
            }
        }

         /// <summary>
        /// 旧お気に入りファイル変換処理
        /// </summary>
        public void oldImport(string favoritePath, bool bPenaltyOut)
        {
            // Every top-level favorite gets isPenaltyOutUsed set to bPenaltyOut and is saved
            // through its own saveToFile into favoritePath. Folders are handed to the private
            // overload, which repeats this for their contents.
            foreach (FavoriteInfo favorInfo in itemlist)
            {
                switch (favorInfo.favoriteType)
                {
                    case FavoriteType.folder:
                        oldImport(favoritePath, favorInfo, bPenaltyOut);
                        break;

                    case FavoriteType.favorite:
                        favorInfo.isPenaltyOutUsed = bPenaltyOut;
                        favorInfo.saveToFile(favoritePath);
                        break;
                }
            }
        }

        /// <summary>
        /// 旧お気に入りファイル変換処理
        /// </summary>
        private void oldImport(string favoritePath, FavoriteInfo folderInfo, bool bPenaltyOut)
        {
            // Applies the same per-entry handling to a folder's children and calls itself again
            // for each nested folder, so favorites at every depth are saved.
            foreach (FavoriteInfo favorInfo in folderInfo.favorList)
            {
                switch (favorInfo.favoriteType)
                {
                    case FavoriteType.folder:
                        oldImport(favoritePath, favorInfo, bPenaltyOut);
                        break;

                    case FavoriteType.favorite:
                        favorInfo.isPenaltyOutUsed = bPenaltyOut;
                        favorInfo.saveToFile(favoritePath);
                        break;
                }
            }
        }

        /// <summary>
        /// 旧お気に入りファイル削除
        /// </summary>
        public void deleteFile(string favoritePath)
        {
            string stFavFileName = favoritePath + "\\bookmark.xml";

            // Checking first turns a missing bookmark.xml, or a missing favorites directory, into
            // a no-op instead of an exception.
            if (File.Exists(stFavFileName))
            {
                File.Delete(stFavFileName);
            }
        }

        /// <summary>新フォーマット開始バージョン</summary>
        public static decimal newformat_version = 6;
    }
}
