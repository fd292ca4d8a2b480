/*
 * Holds one continuous-play group: its id, name, the favorites it plays in order, the path of its
 * own XML file and the saved player layout. loadFromFile reads that file, which needs version
 * "6.0" and a Group root whose id matches groupId. It resolves each Favorite id against the master
 * favorite list of whichever controller instance exists and fills favoriteList and playerInfo.
 * saveToFile writes the same layout through FileSave to groupPath\groupId.xml; when the path
 * changes it deletes the previous file and sets isGroupFileChange. Failures other than a missing
 * file are recorded in the shared ErrorInfo with code 12 and rethrown.
 */
using System;
using DalvoDex.player.utils;
using System.Collections.Generic;
using System.Windows.Forms;
using System.IO;


namespace DalvoDex.player.data
{
    /// <summary>
    /// 連続再生グループ情報クラス
    /// </summary>
    public class ContinuousGroupInfo
    {
        /// <summary>
        /// Version that loadFromFile requires, compared as text, so "6.00" or "6" is rejected with
        /// Code002 even though it is numerically equal; FileSave writes file_version, which holds
        /// the same text.
        /// </summary>
        private const string file_version_6_0 = "6.0";
        /// <summary>
        /// 保存ファイルバージョン
        /// </summary>
        private const string file_version = "6.0";


        /// <summary>
        /// 登録リンク情報リスト
        /// </summary>
        public List<FavoriteInfo> favoriteList { get; private set; }
        /// <summary>
        /// グループID
        /// </summary>
        public string groupId { get; set; }
        /// <summary>
        /// グループ名称
        /// </summary>
        public string groupName { get; set; }
        /// <summary>
        /// グループファイル名
        /// </summary>
        public string fileName { get; set; }
        /// <summary>
        /// グループファイル変更フラグ
        /// </summary>
        public bool isGroupFileChange { get; set; }

        /// <summary>
        /// メニューアイテム
        /// </summary>
        public ToolStripMenuItem menuItem { get; set; }


        /// <summary>
        /// グループ表示中状態
        /// </summary>
        public bool isPlaying { get; set; }
        /// <summary>
        /// グループファイル名
        /// </summary>
        public string groupFileName { get; set; }
        /// <summary>
        /// グループ情報読み込み中
        /// </summary>
        public bool isLoad { get; set; }

        /// <summary>
        /// 連続再生グループ前回終了時の配置情報
        /// </summary>
        public PlayerInfo playerInfo { get; set; }


        /// <summary>
        /// コンストラクタ
        /// </summary>
        public ContinuousGroupInfo()
        {
            // The list is created here, and loadFromFile clears it and refills it in place, so a
            // reference to favoriteList held elsewhere sees the reloaded entries.
            this.favoriteList = new List<FavoriteInfo>();
            // A new group starts not playing, not loaded and with no pending file change;
            // ContinuousGroupList later sets isLoad true because its favorites are read inline,
            // and ContinuousGroupList2 sets it false because its favorites are still in the group
            // file.
            this.isPlaying = false;
            this.isLoad = false;
            this.isGroupFileChange = false;
        }

        /// <summary>
        /// 文字列に変換
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            // Returns groupName as it is, so a group that has no name yet yields null.
            return this.groupName;
        }

        /// <summary>
        /// ファイルから設定を読込む
        /// </summary>
        public void loadFromFile()
        {
            // fileVersion and wkstr hold attribute text between checks and are overwritten as each
            // element is read.
            string fileVersion = "";
            string wkstr = "";

            // Favorite ids are resolved against the master list of DalvoDexControl when an
            // instance exists, and otherwise against that of MediaPlayerControl, so one group file
            // resolves against whichever player is running.
            FavoriteList2 masterList = null;
            if (DalvoDexControl.getInstance() != null)
            {
                masterList = DalvoDexControl.getInstance().favoriteList;
            }
            else if (MediaPlayerControl.getInstance() != null)
            {
                masterList = MediaPlayerControl.getInstance().favoriteList;
            }

            // Because the list is cleared before reading, a failed load leaves favoriteList
            // holding only the entries read before the failing element, not its previous contents.
            if (this.favoriteList != null)
            {
                this.favoriteList.Clear();
            }
            // The shared error slot is reset, so a load that ends without error, including one
            // whose file is missing, leaves ErrorCode at 0.
            ErrorInfo.Instance.ClearError();
            System.Xml.XmlTextReader objXml = null;
            try
            {
                objXml = new System.Xml.XmlTextReader(groupFileName);
                // The first Read consumes the leading node, which FileSave writes as the XML
                // declaration, so the loop starts at the Group root.
                objXml.Read();
                // Elements are matched by name alone, with no check of nesting. Order matters only
                // where a branch needs playerInfo: PlayerOption creates it before its nested
                // CommentWindow, GroupBoxWindow and MediaPlayerOption are reached.
                while (objXml.Read())
                {
                    if (System.Xml.XmlNodeType.Element == objXml.NodeType)
                    {
                        if (objXml.LocalName.Equals("Group"))
                        {
                            // バージョン取得
                            fileVersion = objXml.GetAttribute("version");
                            // A missing or empty version attribute fails with Code001; any text
                            // other than "6.0" fails with Code002 below.
                            if (fileVersion == null || fileVersion.Length == 0)
                            {
                                throw new Exception("グループファイルのフォーマットが不正です。(Code001)");
                            }
                            if (!file_version_6_0.Equals(fileVersion))
                            {
                                throw new Exception("グループファイルのフォーマットが不正です。(Code002)");
                            }
                            // グループID取得
                            string groupId = objXml.GetAttribute("id");
                            // groupId must already be set on this object before loading: the id
                            // attribute is required (Code003) and must equal it exactly (Code004),
                            // so a file written for a different group is refused.
                            if (groupId == null)
                            {
                                throw new Exception("グループファイルのフォーマットが不正です。(Code003)");
                            }
                            if (!this.groupId.Equals(groupId))
                            {
                                throw new Exception("グループファイルのフォーマットが不正です。(Code004)");
                            }
                            // グループ名チェック
                            wkstr = objXml.GetAttribute("name");
                            if (wkstr == null)
                            {
                                throw new Exception("グループファイルのフォーマットが不正です。(Code005)");
                            }
                            // The name stored in the file always wins: an object named "Old" that
                            // loads a file with name="New" ends up as "New", and a null groupName
                            // takes the file's value.
                            if (this.groupName == null)
                            {
                                this.groupName = wkstr;
                            }
                            else
                            {
                                if (!this.groupName.Equals(wkstr))
                                {
                                    this.groupName = wkstr;
                                }
                            }
                        }
                        else if (objXml.LocalName.Equals("FavoriteList"))
                        {
                            if (this.favoriteList == null)
                            {
                                this.favoriteList = new List<FavoriteInfo>();
                            }
                        }
                        else if (objXml.LocalName.Equals("Favorite"))
                        {
                            if (this.favoriteList == null)
                            {
                                throw new Exception("グループファイルのフォーマットが不正です。(Code021)");
                            }
                            // Each Favorite needs a non-blank id (Code022) that the master list
                            // can resolve (Code023). Entries are appended in file order, which is
                            // the order FileSave wrote them, and an id listed twice is added
                            // twice.
                            string wkid = objXml.GetAttribute("id");
                            if (wkid == null || wkid.Trim().Length == 0)
                            {
                                throw new Exception("グループファイルのフォーマットが不正です。(Code022)");
                            }
                            FavoriteInfo temp = masterList.getFavoriteInfo(wkid);
                            if (temp == null)
                            {
                                throw new Exception("グループファイルのフォーマットが不正です。(Code023)");
                            }
                            this.favoriteList.Add(temp);
                        }
                        else if (objXml.LocalName.Equals("PlayerOption"))
                        {
                            // プレイヤ情報取得
                            if (this.playerInfo == null)
                            {
                                // playerInfo is created only when absent, so fields of an existing
                                // PlayerInfo that no element in this file sets keep their values.
                                this.playerInfo = new PlayerInfo();
                            }
                            // Each of left, top, width and height must be present and non-blank
                            // (codes 231, 233, 235, 237) and must parse as an int (codes 232, 234,
                            // 236, 238); int.Parse accepts surrounding spaces and a sign, so " -20
                            // " gives -20, while "12.5" for left fails with Code232.
                            string wkval = objXml.GetAttribute("left");
                            if (wkval == null || wkval.Trim().Length == 0)
                            {
                                throw new Exception("グループファイルのフォーマットが不正です。(Code231)");
                            }
                            try
                            {
                                this.playerInfo.left = int.Parse(wkval);
                            }
                            catch (Exception)
                            {
                                throw new Exception("グループファイルのフォーマットが不正です。(Code232)");
                            }
                            wkval = objXml.GetAttribute("top");
                            if (wkval == null || wkval.Trim().Length == 0)
                            {
                                throw new Exception("グループファイルのフォーマットが不正です。(Code233)");
                            }
                            try
                            {
                                this.playerInfo.top = int.Parse(wkval);
                            }
                            catch (Exception)
                            {
                                throw new Exception("グループファイルのフォーマットが不正です。(Code234)");
                            }
                            wkval = objXml.GetAttribute("width");
                            if (wkval == null || wkval.Trim().Length == 0)
                            {
                                throw new Exception("グループファイルのフォーマットが不正です。(Code235)");
                            }
                            try
                            {
                                this.playerInfo.width = int.Parse(wkval);
                            }
                            catch (Exception)
                            {
                                throw new Exception("グループファイルのフォーマットが不正です。(Code236)");
                            }
                            wkval = objXml.GetAttribute("height");
                            if (wkval == null || wkval.Trim().Length == 0)
                            {
                                throw new Exception("グループファイルのフォーマットが不正です。(Code237)");
                            }
                            try
                            {
                                this.playerInfo.height = int.Parse(wkval);
                            }
                            catch (Exception)
                            {
                                throw new Exception("グループファイルのフォーマットが不正です。(Code238)");
                            }
                        }
                        else if (objXml.LocalName.Equals("CommentWindow"))
                        {
                            // コメントウィンドウ情報取得
                            if (this.playerInfo == null)
                            {
                                // Reached when no PlayerInfo exists yet, that is, when no
                                // PlayerOption came earlier and none was set on the object
                                // beforehand; GroupBoxWindow and MediaPlayerOption fail the same
                                // way with Code251 and Code261.
                                throw new Exception("グループファイルのフォーマットが不正です。(Code241)");
                            }
                            // The four comment-pane widths follow the same pattern: a blank or
                            // missing value gives Code242, 244, 246 or 248, and an unparsable one
                            // gives 243, 245, 247 or 249. The attribute "width" lands in
                            // rightWidth and "dateWidth" in commentDateWidth, the same pairs
                            // FileSave writes back.
                            string temp = objXml.GetAttribute("width");
                            if (temp == null || temp.Trim().Length == 0)
                            {
                                throw new Exception("グループファイルのフォーマットが不正です。(Code242)");
                            }
                            try
                            {
                                this.playerInfo.rightWidth = int.Parse(temp);
                            }
                            catch (Exception)
                            {
                                throw new Exception("グループファイルのフォーマットが不正です。(Code243)");
                            }
                            temp = objXml.GetAttribute("playTimeWidth");
                            if (temp == null || temp.Trim().Length == 0)
                            {
                                throw new Exception("グループファイルのフォーマットが不正です。(Code244)");
                            }
                            try
                            {
                                this.playerInfo.playTimeWidth = int.Parse(temp);
                            }
                            catch (Exception)
                            {
                                throw new Exception("グループファイルのフォーマットが不正です。(Code245)");
                            }
                            temp = objXml.GetAttribute("dateWidth");
                            if (temp == null || temp.Trim().Length == 0)
                            {
                                throw new Exception("グループファイルのフォーマットが不正です。(Code246)");
                            }
                            try
                            {
                                this.playerInfo.commentDateWidth = int.Parse(temp);
                            }
                            catch (Exception)
                            {
                                throw new Exception("グループファイルのフォーマットが不正です。(Code247)");
                            }
                            temp = objXml.GetAttribute("commentWidth");
                            if (temp == null || temp.Trim().Length == 0)
                            {
                                throw new Exception("グループファイルのフォーマットが不正です。(Code248)");
                            }
                            try
                            {
                                this.playerInfo.commentWidth = int.Parse(temp);
                            }
                            catch (Exception)
                            {
                                throw new Exception("グループファイルのフォーマットが不正です。(Code249)");
                            }
                        }
                        else if (objXml.LocalName.Equals("GroupBoxWindow"))
                        {
                            // グループ情報ウィンドウ情報取得
                            if (this.playerInfo == null)
                            {
                                throw new Exception("グループファイルのフォーマットが不正です。(Code251)");
                            }
                            // groupListWidth comes from this element's own width attribute, not
                            // from PlayerOption's width; only the element name tells the two
                            // apart.
                            string temp = objXml.GetAttribute("width");
                            if (temp == null || temp.Trim().Length == 0)
                            {
                                throw new Exception("グループファイルのフォーマットが不正です。(Code252)");
                            }
                            try
                            {
                                this.playerInfo.groupListWidth = int.Parse(temp);
                            }
                            catch (Exception)
                            {
                                throw new Exception("グループファイルのフォーマットが不正です。(Code253)");
                            }
                        }
                        else if (objXml.LocalName.Equals("MediaPlayerOption"))
                        {
                            // メディアプレイヤ情報取得
                            if (this.playerInfo == null)
                            {
                                throw new Exception("グループファイルのフォーマットが不正です。(Code261)");
                            }
                            // Any int in the file, such as 150 or -5, is stored in volume as it
                            // is; a blank value gives Code262 and an unparsable one Code263.
                            string temp = objXml.GetAttribute("volume");
                            if (temp == null || temp.Trim().Length == 0)
                            {
                                throw new Exception("グループファイルのフォーマットが不正です。(Code262)");
                            }
                            try
                            {
                                this.playerInfo.volume = int.Parse(temp);
                            }
                            catch (Exception)
                            {
                                throw new Exception("グループファイルのフォーマットが不正です。(Code263)");
                            }
                        }
                    }
                }
            }
            catch (FileNotFoundException)
            {
                // グループファイルが無くなっていても問題としない対応

            }
            catch (DirectoryNotFoundException)
            {
                // グループファイルが無くなっていても問題としない対応

            }
            catch (Exception e)
            {
                // Every other failure, including the format errors above and XML parse errors, is
                // recorded as error code 12 with the cause appended and then rethrown. A missing
                // file or folder is caught above and swallowed, leaving favoriteList empty and no
                // error recorded.
                ErrorInfo.Instance.setErrorInfo(12, "グループファイルの読み込みでエラーが発生しました。（原因：" + e.Message + ")");
                throw e;
            }
            finally
            {
                // The reader is closed on every exit, including the throws above, so a failed load
                // does not leave the file open.
                if (objXml != null)
                {
                    objXml.Close();
                }
            }
        }
        /// <summary>
        /// ファイルに保存する
        /// </summary>
        /// <param name="groupPath"></param>
        public void saveToFile(string groupPath)
        {
            // SaveFileUtils is given FileSave as the routine that writes the target path.
            ErrorInfo.Instance.ClearError();

            string oldFileName = groupFileName;
            // The path is rebuilt from groupId on every save, e.g. groupPath "groups" and groupId
            // "g1" give "groups\g1.xml". It is assigned before the write so the object points at
            // the new file, and the catch puts the old name back if the write throws.
            this.groupFileName = groupPath + "\\" + groupId + ".xml";

            const string msg = "連続再生グループ定義ファイル";
            try
            {
                SaveFileUtils.saveToFile(msg, this.groupFileName, FileSave);
            }
            catch (Exception e)
            {
                // After a failed write, groupFileName again names the previous file, which has not
                // been touched, because deletion happens only after a successful write.
                this.groupFileName = oldFileName;
                throw e;
            }

            // Only a change of path triggers cleanup: a first save (old name null) or a save to
            // the same path deletes nothing. When the path has changed, the old file is deleted
            // and isGroupFileChange marks that the filename held in the ContinuousGroupList2 index
            // is stale; its SaveChild clears the flag when it writes that entry.
            if (oldFileName != null && oldFileName.Equals(this.groupFileName) == false)
            {
                File.Delete(oldFileName);

                isGroupFileChange = true;
            }
        }

        /// <summary>
        /// Writes the layout loadFromFile reads: a Group root with version, id and name, an
        /// optional PlayerOption block holding CommentWindow, GroupBoxWindow and MediaPlayerOption
        /// as children, then a FavoriteList with one Favorite id per entry in list order. Nesting
        /// the three windows inside PlayerOption keeps them after the element that creates
        /// playerInfo when the file is read back.
        /// </summary>
        private void FileSave(string stFileName)
        {
            System.Xml.XmlTextWriter objXml = null;
            try
            {
                objXml = new System.Xml.XmlTextWriter(stFileName, System.Text.Encoding.UTF8);
                objXml.Formatting = System.Xml.Formatting.Indented;
                // WriteStartDocument(true) emits the declaration with standalone="yes"; this is
                // the node that loadFromFile skips with its first Read.
                objXml.WriteStartDocument(true);
                objXml.WriteStartElement("Group");
                objXml.WriteAttributeString("version", file_version);
                objXml.WriteAttributeString("id", groupId);
                objXml.WriteAttributeString("name", groupName);
                // プレイヤ情報保存
                if (playerInfo != null)
                {
                    // Written only when playerInfo is set; loading a file without this block
                    // leaves the object's playerInfo as it was.
                    objXml.WriteStartElement("PlayerOption");
                    objXml.WriteAttributeString("left", playerInfo.left.ToString());
                    objXml.WriteAttributeString("top", playerInfo.top.ToString());
                    objXml.WriteAttributeString("width", playerInfo.width.ToString());
                    objXml.WriteAttributeString("height", playerInfo.height.ToString());
                    // コメントウィンドウ
                    objXml.WriteStartElement("CommentWindow");
                    objXml.WriteAttributeString("width", playerInfo.rightWidth.ToString());
                    objXml.WriteAttributeString("playTimeWidth", playerInfo.playTimeWidth.ToString());
                    objXml.WriteAttributeString("dateWidth", playerInfo.commentDateWidth.ToString());
                    objXml.WriteAttributeString("commentWidth", playerInfo.commentWidth.ToString());
                    objXml.WriteEndElement();
                    // グループ情報リスト
                    objXml.WriteStartElement("GroupBoxWindow");
                    objXml.WriteAttributeString("width", playerInfo.groupListWidth.ToString());
                    objXml.WriteEndElement();
                    // メディアプレイヤ
                    objXml.WriteStartElement("MediaPlayerOption");
                    objXml.WriteAttributeString("volume", playerInfo.volume.ToString());
                    objXml.WriteEndElement();

                    // Closes PlayerOption after its three children.
                    objXml.WriteEndElement();
                }
                // リンク情報
                objXml.WriteStartElement("FavoriteList");
                // An empty favoriteList still produces an empty FavoriteList element.
                foreach (FavoriteInfo item in favoriteList)
                {
                    objXml.WriteStartElement("Favorite");
                    objXml.WriteAttributeString("id", item.favoriteId);
                    objXml.WriteEndElement();
                }
                objXml.WriteEndElement();

                // Closes the Group root.
                objXml.WriteEndElement();
            }
            finally
            {
                // Runs even when a write above throws, so the writer is released in every case.
                if (objXml != null)
                {
                    // バッファー内容の吐き出し、バッファークリア
                    objXml.Flush();
                    objXml.Close();
                }
            }
        }

        /// <summary>
        /// ファイルを削除する
        /// </summary>
        public void remove()
        {
            // Deletion is skipped when no file name was ever set or the file is already gone, so
            // remove can be called on a group that was never saved.
            if (this.groupFileName != null && File.Exists(this.groupFileName))
            {
                File.Delete(this.groupFileName);
            }
        }
    }
}
