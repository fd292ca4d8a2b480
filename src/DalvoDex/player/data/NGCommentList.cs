/*
 * Keeps an ordered in-memory list of NG rules, saves it to and loads it from an XML file in the
 * startup directory, and tests a comment against it. Callers edit the list directly through
 * index-based get, add, remove and clear. saveToFile passes FileSave to SaveFileUtils as the
 * writer callback, while loadFromFile replaces the whole list with what it reads. add, saveToFile
 * and loadFromFile first clear the shared ErrorInfo singleton.
 */
namespace DalvoDex.player.data
{
    using System;
    using System.Collections.Generic;
    using System.Text;
    using System.IO;
    using System.Xml;
    using DalvoDex.overlay.data;
    using DalvoDex.player.utils;
    using DalvoDex.player.core;

    // NG Comment List
    [Serializable]
    public class NGCommentList
    {
        /// <summary>
        /// The getter returns the live list, so callers can change its contents but not replace it;
        /// list order fixes both indices and the order ngCheck tries rules.
        /// </summary>
        public List<NGInfo> itemlist { get; private set; }

        //Constructor
        public NGCommentList()
        {
            this.itemlist = new List<NGInfo>();
        }

        // number of NG info
        public int count
        {
            get
            {
                return this.itemlist.Count;
            }
        }

        // get NG info
        public NGInfo get(int index)
        {
            return this.itemlist[index];
        }

        // add NG info
        public int add(NGInfo ngInfo)
        {
            ErrorInfo.Instance.ClearError();
            this.itemlist.Add(ngInfo);
            // The new item is always last, so its index is Count - 1; adding to a list of 3
            // returns 3. Null and duplicate entries are accepted.
            return this.itemlist.Count - 1;
        }

        // remove NG info
        public void remove(int nIndex)
        {
            // Items after nIndex shift down by one, so indices returned earlier by add can point
            // at different items afterwards.
            this.itemlist.RemoveAt(nIndex);
        }

        // clear all NG info
        public void clear()
        {
            this.itemlist.Clear();
        }

        // save on file
        #region save on file
        public void saveToFile()
        {
            ErrorInfo.Instance.ClearError();

            string stFileName = DalvoDexUtils.getStartupPath() + "\\" + NGCommentList.ngcomment_file;
            string stMessage = "NGリストファイル";
            // The actual writing happens in FileSave, which SaveFileUtils calls through the
            // delegate with the file name.
            SaveFileUtils.saveToFile(stMessage, stFileName, new SaveFileUtils.FileSaveDelegate(this.FileSave));
        }

        /// <summary>
        /// Writes a root NGCommentList element with version 1.0 and one NGComment element per item,
        /// carrying target, regexp and value attributes.
        /// </summary>
        public void FileSave(string stFileName)
        {
            XmlTextWriter txtWriter = null;
            try
            {
                txtWriter = new XmlTextWriter(stFileName, Encoding.UTF8);
                txtWriter.Formatting = Formatting.Indented;
                txtWriter.WriteStartDocument(true);    //xml
                txtWriter.WriteStartElement("NGCommentList");
                txtWriter.WriteAttributeString("version", "1.0");

                for (int i = 0; i < this.itemlist.Count; i++)
                {
                    NGInfo ngInfo = this.itemlist[i];
                    txtWriter.WriteStartElement("NGComment");
                    // A type other than comment or id gets no target attribute, so on load that
                    // entry keeps NGInfo's default ngType.
                    switch (ngInfo.ngType)
                    {
                        case NGInfoType.comment:
                            txtWriter.WriteAttributeString("target", NGCommentList.target_comment);
                            break;
                        case NGInfoType.id:
                            txtWriter.WriteAttributeString("target", NGCommentList.target_id);
                            break;
                    }
                    // Stored as "1" or "0" because loadFromFile treats only the integer 1 as true.
                    if (ngInfo.isRegExp)
                    {
                        txtWriter.WriteAttributeString("regexp", "1");
                    }
                    else
                    {
                        txtWriter.WriteAttributeString("regexp", "0");
                    }
                    txtWriter.WriteAttributeString("value", ngInfo.text);

                    txtWriter.WriteEndElement();
                }

                txtWriter.WriteEndElement();
            }
            finally
            {
                // Flushing and closing in finally releases the file even when a write throws; the
                // exception still reaches the caller.
                if (txtWriter != null)
                {
                    txtWriter.Flush();
                    txtWriter.Close();
                }
            }
        }
        #endregion save on file

        // load from file
        #region load from file
        public void loadFromFile()
        {
            int nResult;
            string buf;
            string stValue = "";
            NGInfo ngInfo = null;

            ErrorInfo.Instance.ClearError();

            // Clearing comes first, so a missing file leaves an empty list and a read error leaves
            // only the entries parsed before it.
            this.itemlist.Clear();

            try
            {
                string stFileName = DalvoDexUtils.getStartupPath() + "\\" + NGCommentList.ngcomment_file;
                XmlTextReader reader = new XmlTextReader(stFileName);
                // With no resolver, the reader does not fetch external resources such as DTDs
                // referenced by the file.
                reader.XmlResolver = null;
                // This first read consumes the first node before the loop, so the loop only looks
                // at the nodes after it.
                reader.Read();

                while (reader.Read())
                {
                    if ((reader.NodeType == XmlNodeType.Element))
                    {
                        if (reader.LocalName.Equals("NGCommentList"))
                        {
                            buf = reader.GetAttribute("version");
                        }
                        else if (reader.LocalName.Equals("NGComment"))
                        {
                            ngInfo = new NGInfo();
                            buf = reader.GetAttribute("target");
                            // A missing or unknown target leaves ngType at NGInfo's default value.
                            if (buf == NGCommentList.target_comment)
                            {
                                ngInfo.ngType = NGInfoType.comment;
                            }
                            else if (buf == NGCommentList.target_id)
                            {
                                ngInfo.ngType = NGInfoType.id;
                            }
                            buf = reader.GetAttribute("regexp");
                            try
                            {
                                // A missing attribute makes int.Parse throw on null, and text such
                                // as "yes" throws a FormatException; both fall back to 0. A value
                                // of "2" also ends up as not a regular expression.
                                nResult = int.Parse(buf);
                            }
                            catch (Exception)
                            {
                                nResult = 0;
                            }
                            // If the value attribute is missing, GetAttribute returns null and the
                            // entry's text is stored as null.
                            stValue = reader.GetAttribute("value");
                            if (nResult == 1)
                            {
                                ngInfo.isRegExp = true;
                            }
                            else
                            {
                                ngInfo.isRegExp = false;
                            }
                            ngInfo.text = stValue;
                            this.itemlist.Add(ngInfo);
                        }
                    }
                    else
                    {
                        switch (reader.NodeType)
                        {
                            case XmlNodeType.EndElement:
                                break;
                            default:
                                break;
                        }
                    }
                }

                reader.Close();

            }
            catch (System.IO.FileNotFoundException)
            {
                // Non
            }
            catch (System.IO.DirectoryNotFoundException)
            {
                // Non
            }
            catch (Exception ex)
            {
                // Malformed XML and other errors are recorded in ErrorInfo under code 12 instead
                // of being thrown. A missing file or directory is treated as an empty list and
                // records no error.
                ErrorInfo.Instance.setErrorInfo(12, "NGコメントファイルの読み込みでエラーが発生しました。（原因：" + ex.Message + ")");
            }
        }
        #endregion load from file

        // NG check
        public bool ngCheck(nicoComment comment)
        {
            // With an empty list the loop never runs and the result is false.
            bool isNG = false;

            //NG判定
            foreach (NGInfo ngInfo in this.itemlist)
            {
                // The first matching rule ends the search, and later rules are not checked.
                isNG = PlayerNGUtils.ngCheck(comment, ngInfo);
                if (isNG)
                {
                    break;
                }
            }

            return isNG;
        }

        #region const value
        //ファイル名
        private const string ngcomment_file = "NGComment.xml";

        //ターゲット
        private const string target_comment = "comment";
        private const string target_id = "id";

        // 整数値
        private const int target_comment_value = 1;
        private const int target_id_value = 0;
        #endregion const value

    }
}
