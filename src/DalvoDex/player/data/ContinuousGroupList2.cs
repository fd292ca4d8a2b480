/*
 * Adds the "6.0" index format to the group list. In this format grouplist.xml holds a GroupList
 * root with one Group element per group, giving its id, its name and the path of its own file;
 * favorites and layout live in the per-group files that ContinuousGroupInfo reads and writes.
 * loadFromFile(groupPath) fills groupList from such an index and stops early with an empty list
 * when the file's version is below 6.0. oldImport writes each group already in the list to its own
 * file, and the save methods write the index through this class's FileSave.
 */
using System;
using System.Globalization;
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;
using System.Xml;
using DalvoDex.player.utils;

namespace DalvoDex.player.data
{
    /// <summary>
    /// 連続再生グループリスト
    /// </summary>
    public class ContinuousGroupList2 : ContinuousGroupList
    {
        private const string file_version_6_0 = "6.0";
        /// <summary>
        /// Threshold used by loadFromFile: an index whose version parses below this value is
        /// treated as the older format. As a public static field, a change to it affects every
        /// instance.
        /// </summary>
        public static decimal newformat_version = 6.0M;

        /// <summary>
        /// 保存ファイルバージョン
        /// </summary>
        private const string file_version = "6.0";

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public ContinuousGroupList2(FavoriteList favoriteList) :
            base(favoriteList)
        {
        }

        /// <summary>
        /// ファイルに保存する
        /// </summary>
        public override void saveToFile()
        {
            // On any ContinuousGroupList2 this override runs instead of the base method, so saves
            // reach this class's FileSave and the 6.0 layout rather than the base 4.0 one.
            ErrorInfo.Instance.ClearError();

            // Requires a DalvoDexControl instance and a configured groupPath. Otherwise this line
            // throws.
            string stConfigFile = DalvoDexControl.getInstance().optionInfo.groupPath + "\\" + ContinuousGroupList.group_file;
            const string msg = "連続再生グループ定義ファイル";
            SaveFileUtils.saveToFile(msg, stConfigFile, FileSave);
        }
        public void saveToFile(string groupPath)
        {
            // Works like saveToFile() but with the folder given by the caller, e.g. "groups" gives
            // "groups\grouplist.xml".
            ErrorInfo.Instance.ClearError();

            string stConfigFile = groupPath + "\\" + ContinuousGroupList.group_file;
            const string msg = "連続再生グループ定義ファイル";
            SaveFileUtils.saveToFile(msg, stConfigFile, FileSave);
        }


        /// <summary>
        /// The element names differ from the base layout only in case (GroupList and Group), and
        /// the name comparisons on reading are case-sensitive, so each loadFromFile recognises only
        /// its own layout.
        /// </summary>
        private void FileSave(string stFileName)
        {
            System.Xml.XmlTextWriter objXml = null;
            try
            {
                objXml = new System.Xml.XmlTextWriter(stFileName, System.Text.Encoding.UTF8);
                objXml.Formatting = System.Xml.Formatting.Indented;
                objXml.WriteStartDocument(true);

                objXml.WriteStartElement("GroupList");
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
        /// Each entry records groupFileName, the path that loadFromFile checks with File.Exists.
        /// isGroupFileChange is cleared as the entry is written, because the index now holds the
        /// group's current path.
        /// </summary>
        private void SaveChild(ContinuousGroupInfo groupInfo, System.Xml.XmlTextWriter writer)
        {
            writer.WriteStartElement("Group");
            writer.WriteAttributeString("id", groupInfo.groupId);
            writer.WriteAttributeString("name", groupInfo.groupName);
            writer.WriteAttributeString("filename", groupInfo.groupFileName);
            groupInfo.isGroupFileChange = false;
            writer.WriteEndElement();
        }

        /// <summary>
        /// ファイルから設定を読込む
        /// </summary>
        public void loadFromFile(string groupPath)
        {
            string fileVersion = "";
            string wkstr = "";
            string wkId = null;

            ContinuousGroupInfo wkgroup = null;

            List<ContinuousGroupInfo> wkgroupList = null;

            // Clearing comes first, so every early exit (missing file, old version or failed
            // check) leaves groupList either empty or holding only the groups read before the
            // failure.
            ErrorInfo.Instance.ClearError();
            // リストのクリア
            groupList.Clear();

            // 構成ファイルオープン
            XmlTextReader objXml = null;
            try
            {
                string configFile = null;
                // A null groupPath falls back to the startup folder, where the base class keeps
                // its file.
                if (groupPath != null)
                {
                    configFile = groupPath + "\\" + ContinuousGroupList.group_file;
                }
                else
                {
                    configFile = DalvoDexUtils.getStartupPath() + "\\" + ContinuousGroupList.group_file;
                }
                objXml = new System.Xml.XmlTextReader(configFile);
                objXml.Read();
                wkgroupList = this.groupList;
                while (objXml.Read())
                {
                    if (System.Xml.XmlNodeType.Element == objXml.NodeType)
                    {
                        if (objXml.LocalName.Equals("GroupList"))
                        {
                            // バージョン取得
                            fileVersion = objXml.GetAttribute("version");
                            try
                            {
                                this.fileVersion = decimal.Parse(fileVersion, CultureInfo.InvariantCulture);
                            }
                            catch
                            {
                                throw new Exception("連続再生リストファイルのフォーマットが不正です。(Code000)");
                            }
                            // Example: version "4.0" parses to 4.0, which is below 6.0, so the
                            // method returns with groupList empty and the finally block still
                            // closes the reader; "6.0" or "6.5" go on to the Group elements.
                            if (this.fileVersion < newformat_version)
                            {
                                // 新フォーマットではないため終了する
                                return;
                            }
                        }
                        else if (objXml.LocalName.Equals("Group"))
                        {
                            // ID
                            wkId = objXml.GetAttribute("id");
                            if (wkId == null)
                            {
                                throw new Exception("連続再生リストファイルのフォーマットが不正です。(Code101)");
                            }
                            // Ids and names must be unique among the groups read so far (Code102
                            // and Code104), as in the base format.
                            if (isGroupIdCheck(wkId))
                            {
                                // ファイルフォーマットチェック
                                throw new Exception("連続再生リストファイルのフォーマットが不正です。(Code102)");
                            }
                            // 名称
                            wkstr = objXml.GetAttribute("name");
                            if (wkstr == null)
                            {
                                throw new Exception("連続再生リストファイルのフォーマットが不正です。(Code103)");
                            }
                            if (isGroupNameCheck(wkstr, null))
                            {
                                // ファイルフォーマットチェック
                                throw new Exception("連続再生リストファイルのフォーマットが不正です。(Code104)");
                            }
                            // グループファイル
                            string filename = objXml.GetAttribute("filename");
                            // The filename is required, trimmed and must name an existing file, so
                            // a single missing group file rejects the whole index with Code106
                            // rather than skipping that group.
                            if (filename == null || filename.Trim().Length == 0)
                            {
                                throw new Exception("連続再生リストファイルのフォーマットが不正です。(Code105)");
                            }
                            filename = filename.Trim();
                            if (File.Exists(filename) == false)
                            {
                                throw new Exception("連続再生リストファイルのフォーマットが不正です。(Code106)");
                            }

                            wkgroup = new ContinuousGroupInfo();
                            wkgroup.groupId = wkId;
                            wkgroup.groupName = wkstr;
                            wkgroup.groupFileName = filename;
                            // isLoad false marks that favorites and layout are still in the group
                            // file; ContinuousGroupInfo.loadFromFile reads them using the groupId
                            // and groupFileName set here.
                            wkgroup.isLoad = false;
                            wkgroupList.Add(wkgroup);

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
                // Failures other than a missing file or folder are stored as error code 12 and
                // rethrown.
                ErrorInfo.Instance.setErrorInfo(12, "グループファイルの読み込みでエラーが発生しました。（原因：" + e.Message + ")");
                throw e;
            }
            finally
            {
                if (objXml != null)
                {
                    objXml.Close();
                }
            }
        }

        /// <summary>
        /// Writes each group already in groupList, such as groups read by the inherited 4.0
        /// loadFromFile with their favorites filled inline, to its own file under groupPath.
        /// ContinuousGroupInfo.saveToFile sets each group's groupFileName; the index itself is not
        /// written here.
        /// </summary>
        public void oldImport(string groupPath)
        {
            // グループファイルを作成する
            foreach (ContinuousGroupInfo temp in this.groupList)
            {
                temp.saveToFile(groupPath);
            }
        }

        /// <summary>
        /// Deletes grouplist.xml from groupPath when it is present; nothing happens when it is
        /// absent.
        /// </summary>
        public void deleteFile(string groupPath)
        {
            string filename = groupPath + "\\" + ContinuousGroupList.group_file;
            if (File.Exists(filename))
            {
                File.Delete(filename);
            }
        }
    }
}
