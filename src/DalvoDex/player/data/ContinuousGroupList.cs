/*
 * Reads and writes grouplist.xml in the startup folder in the "4.0" layout, where each group
 * element carries its id and name and lists its favorites inline. loadFromFile rebuilds groupList
 * from that file; it rejects duplicate ids or names and resolves favorite ids through the
 * FavoriteList given to the constructor. Groups built here are marked isLoad true because their
 * favorites are already filled. saveToFile writes the list back through FileSave and SaveChild,
 * and the indexers and the two check methods look groups up by position, id or name.
 * ContinuousGroupList2 extends this class with the "6.0" index format.
 */
using System;
using System.Globalization;
using System.Text;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Xml;
using System.IO;
using DalvoDex.player.utils;


namespace DalvoDex.player.data
{
    /// <summary>
    /// 連続再生グループリスト
    /// </summary>
    public class ContinuousGroupList
    {
        /// <summary>
        /// グループリストファイル
        /// </summary>
        internal const string group_file = "grouplist.xml";
        private const string file_version_4 = "4.0";
        /// <summary>
        /// 保存ファイルバージョン
        /// </summary>
        private const string file_version = "4.0";

        /// <summary>
        /// グループリスト情報
        /// </summary>
        public List<ContinuousGroupInfo> groupList { get; private set; }

        /// <summary>
        /// 連続再生メニュー親アイテム
        /// </summary>
        public ToolStripMenuItem topMenuItem { get; set; }

        /// <summary>
        /// ファイルバージョン
        /// </summary>
        public decimal fileVersion { get; set; }

        /// <summary>
        /// お気に入りリストの参照
        /// </summary>
        internal FavoriteList favoriteList;

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public ContinuousGroupList(FavoriteList favoriteList)
        {
            // groupList is created once and reloaded in place by loadFromFile; favoriteList is
            // kept as given and is only read when favorite ids are resolved.
            groupList = new List<ContinuousGroupInfo>();
            this.favoriteList = favoriteList;
        }

        /// <summary>
        /// 連続再生グループのインデックスアドレス
        /// </summary>
        /// <param name="index"></param>
        /// <returns></returns>
        public ContinuousGroupInfo this[int index]
        {
            get
            {
                // An index at or past the end returns null instead of throwing; a negative index
                // still reaches the List indexer, which throws ArgumentOutOfRangeException.
                if (index < groupList.Count)
                {
                    return groupList[index];
                }
                else
                {
                    return null;
                }
            }
        }

        /// <summary>
        /// 連続再生グループのキーアドレス
        /// </summary>
        /// <param name="groupId"></param>
        /// <returns></returns>
        public ContinuousGroupInfo this[string groupId]
        {
            get
            {
                ContinuousGroupInfo wkInfo = null;
                // Linear search that returns the first group whose id matches exactly
                // (case-sensitive), or null when none does.
                foreach (ContinuousGroupInfo temp in groupList)
                {
                    if (temp.groupId.Equals(groupId))
                    {
                        wkInfo = temp;
                        break;
                    }
                }
                return wkInfo;
            }
        }

        /// <summary>
        /// ファイルから設定を読込む
        /// </summary>
        public void loadFromFile()
        {
            string fileVersion = "";
            string wkstr = "";
            string wkId = null;

            ContinuousGroupInfo wkgroup = null;

            List<ContinuousGroupInfo> wkgroupList = null;

            // The error slot and groupList are cleared before the file is opened, so a missing
            // file leaves an empty list and no error.
            ErrorInfo.Instance.ClearError();
            // リストのクリア
            groupList.Clear();

            // 構成ファイルオープン
            try
            {
                string configFile = DalvoDexUtils.getStartupPath() + "\\" + ContinuousGroupList.group_file;
                // Elements are matched by name regardless of nesting once the first Read has
                // consumed the leading declaration.
                System.Xml.XmlTextReader objXml = new System.Xml.XmlTextReader(configFile);
                objXml.Read();
                // Groups are added straight into groupList as they are read, so the duplicate
                // checks below see the earlier groups, and a failed load leaves the groups read so
                // far.
                wkgroupList = this.groupList;
                while (objXml.Read())
                {
                    if (System.Xml.XmlNodeType.Element == objXml.NodeType)
                    {
                        if (objXml.LocalName.Equals("grouplist"))
                        {
                            // バージョン取得
                            fileVersion = objXml.GetAttribute("version");
                            try
                            {
                                // The version is parsed with the invariant culture, so "4.0" reads
                                // as 4.0 in any locale; a missing or non-numeric attribute gives
                                // Code000. The value is stored but not compared here.
                                this.fileVersion = decimal.Parse(fileVersion, CultureInfo.InvariantCulture);
                            }
                            catch
                            {
                                throw new Exception("連続再生リストファイルのフォーマットが不正です。(Code000)");
                            }
                        }
                        else if (objXml.LocalName.Equals("group"))
                        {
                            // ID
                            wkId = objXml.GetAttribute("id");
                            if (wkId == null)
                            {
                                throw new Exception("ファイルフォーマットが不正です");
                            }
                            // isGroupIdCheck scans the groups already added, so a second group
                            // with an id seen earlier rejects the whole file; names are checked
                            // the same way, with no excepted group.
                            if (isGroupIdCheck(wkId))
                            {
                                // ファイルフォーマットチェック
                                throw new Exception("ファイルフォーマットが不正です");
                            }
                            // 名称
                            wkstr = objXml.GetAttribute("name");
                            if (wkstr == null)
                            {
                                throw new Exception("ファイルフォーマットが不正です");
                            }
                            if (isGroupNameCheck(wkstr, null))
                            {
                                // ファイルフォーマットチェック
                                throw new Exception("ファイルフォーマットが不正です");
                            }

                            // isLoad is true because this format keeps favorites in this file, so
                            // the group's favorite list is complete once the following favorite
                            // elements are read.
                            wkgroup = new ContinuousGroupInfo();
                            wkgroup.groupId = wkId;
                            wkgroup.groupName = wkstr;
                            wkgroup.isLoad = true;
                            wkgroupList.Add(wkgroup);
                        }
                        else if (objXml.LocalName.Equals("favorite"))
                        {
                            // A favorite element belongs to the most recent group element, and one
                            // that appears before any group is a format error; its id must be
                            // non-blank and known to favoriteList.
                            if (wkgroup == null)
                            {
                                throw new Exception("ファイルフォーマットが不正です");
                            }
                            // グループID
                            wkId = objXml.GetAttribute("id");
                            if (wkId == null || wkId.Trim().Length == 0)
                            {
                                throw new Exception("ファイルフォーマットが不正です");
                            }
                            FavoriteInfo fi = favoriteList.getFavoriteInfo(wkId);
                            if (fi == null)
                            {
                                throw new Exception("ファイルフォーマットが不正です");
                            }
                            wkgroup.favoriteList.Add(fi);
                        }
                    }
                }
                objXml.Close();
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
                // Failures other than a missing file or folder are stored as error code 12 with
                // the cause and rethrown.
                ErrorInfo.Instance.setErrorInfo(12, "グループファイルの読み込みでエラーが発生しました。（原因：" + e.Message + ")");
                throw e;
            }
        }
        /// <summary>
        /// ファイルに保存する
        /// </summary>
        public virtual void saveToFile()
        {
            // ContinuousGroupList2 overrides this method to write under the configured group path;
            // this version writes to the startup folder in the 4.0 layout produced by this class's
            // FileSave.
            ErrorInfo.Instance.ClearError();

            string stConfigFile = DalvoDexUtils.getStartupPath() + "\\" + ContinuousGroupList.group_file;
            const string msg = "連続再生グループ定義ファイル";
            SaveFileUtils.saveToFile(msg, stConfigFile, FileSave);
        }


        /// <summary>
        /// Writes the grouplist root with version "4.0" and one group element per entry in list
        /// order, so loadFromFile reads the groups back in the same order.
        /// </summary>
        private void FileSave(string stFileName)
        {
            System.Xml.XmlTextWriter objXml = null;
            try
            {
                objXml = new System.Xml.XmlTextWriter(stFileName, System.Text.Encoding.UTF8);
                objXml.Formatting = System.Xml.Formatting.Indented;
                objXml.WriteStartDocument(true);

                objXml.WriteStartElement("grouplist");
                objXml.WriteAttributeString("version", file_version);

                for (int i = 0; i < groupList.Count; i++)
                {
                    ContinuousGroupInfo groupInfo = groupList[i];
                    SaveChild(groupInfo, objXml);
                }
                objXml.WriteEndElement();
            }
            finally
            {
                if (objXml != null)
                {
                    // バッファー内容の吐き出し、バッファークリア
                    objXml.Flush();
                    objXml.Close();
                }
            }
        }

        /// <summary>
        /// Each group carries its id and name as attributes and one favorite child per entry, the
        /// layout loadFromFile expects.
        /// </summary>
        private void SaveChild(ContinuousGroupInfo groupInfo, System.Xml.XmlTextWriter writer)
        {
            writer.WriteStartElement("group");
            writer.WriteAttributeString("id", groupInfo.groupId);
            writer.WriteAttributeString("name", groupInfo.groupName);
            // リンク情報
            foreach (FavoriteInfo item in groupInfo.favoriteList)
            {
                writer.WriteStartElement("favorite");
                writer.WriteAttributeString("id", item.favoriteId);
                writer.WriteEndElement();
            }
            writer.WriteEndElement();
        }

        /// <summary>
        /// Returns true when any group already has this id, compared exactly; an empty list gives
        /// false.
        /// </summary>
        public bool isGroupIdCheck(string groupId)
        {
            if (this.groupList == null) return false;
            foreach (ContinuousGroupInfo temp in this.groupList)
            {
                if (temp.groupId.Equals(groupId))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Returns true when some group has the name, unless exceptInfo's current name already
        /// equals it, in which case every match is ignored. Example: with groups "A" and "B",
        /// renaming A to "B" with exceptInfo A matches B, and A's name "A" differs, so the result
        /// is true; renaming A to "A" gives false.
        /// </summary>
        public bool isGroupNameCheck(string groupName, ContinuousGroupInfo exceptInfo)
        {
            if (this.groupList == null) return false;
            foreach (ContinuousGroupInfo temp in this.groupList)
            {
                if (temp.groupName.Equals(groupName))
                {
                    if (exceptInfo == null || exceptInfo.groupName.Equals(groupName) == false)
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Id creation is delegated to IdUtils.makeGroupId, and nothing here checks the result
        /// against groupList.
        /// </summary>
        public string makeGroupId()
        {
            return IdUtils.makeGroupId();
        }
    }
}
