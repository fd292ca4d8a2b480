/*
 * Builds the history tree in historyList from a history XML file of version newformat_version or
 * later, reading it with XmlTextReader. Element depth is tracked in nCount, and checkElement4
 * checks each element against that depth and the number of open categories before it is handled.
 * Open categories sit on a stack in categoryList. Each history is attached at once to the
 * innermost open category or to historyList, while a category is attached to its parent only when
 * it closes, which keeps siblings in file order. Any structural or attribute error throws, and
 * entries added before the error stay in historyList.
 */
using System;
using System.Globalization;
using System.Collections.Generic;
using System.Xml;
using System.IO;
using DalvoDex.player;
using System.Web;

using DalvoDex.player.data;
using DalvoDex.player.utils;
using System.Windows.Forms;

namespace DalvoDex.overlay.data
{
    public class RealiveHistoryList2 : RealiveHistoryList
    {
        public RealiveHistoryList2(OptionInfo optionInfo)
            : base(optionInfo)
        {
        }
        /// <summary>
        /// Lowest file version loadFromFile4 parses; a historylist with a lower version makes it
        /// return before any entry is read.
        /// </summary>
        public static decimal newformat_version = 4;

        /// <summary>
        /// Throws on an unsupported version or on a malformed element or attribute, and the finally
        /// block closes the reader whether the load finishes, returns early or throws. A missing
        /// file returns without error and without touching historyList.
        /// </summary>
        public void loadFromFile4(string filename)
        {
            XmlTextReader XMLReader = null;
            // Depth of the current element: 1 for historylist, 2 for its children, and one more
            // for each nested level. It goes up on each start tag and down on each end tag or
            // self-closing element.
            int nCount = 0;
            string attribute = null;

            RealiveHistory realiveHistory = null;
            RealiveHistory category = null;
            // Stack of categories whose end tag has not been read yet; the last item is the
            // innermost.
            List<RealiveHistory> categoryList = new List<RealiveHistory>();

            // Runs before the existence check, so it happens even when the file is missing.
            ErrorInfo.Instance.ClearError();
            try
            {
                //// ファイル存在チェック
                if (!File.Exists(filename))
                {
                    return;
                }

                XMLReader = new XmlTextReader(filename);
                // With no resolver, external DTDs and entities referenced by the file are not
                // fetched.
                XMLReader.XmlResolver = null;
                // Consumes the file's first node before the loop, so that node never reaches the
                // switch or checkElement4.
                XMLReader.Read();
                while (XMLReader.Read())
                {
                    switch (XMLReader.NodeType)
                    {
                        case XmlNodeType.Element:
                            nCount++;

                            // Example: historylist, then category, then history gives depths 1, 2
                            // and 3 with 0, 0 and 1 open categories, and each passes. A child
                            // element inside a history fails here with Code001.
                            if (!checkElement4(XMLReader, nCount, categoryList.Count))
                            {
                                throw new Exception("実況履歴ファイル不正(Code001)");
                            }
                            if (XMLReader.LocalName.Equals("historylist"))
                            {
                                attribute = XMLReader.GetAttribute("version");
                                if (attribute != null && attribute.Length > 0)
                                {
                                    // InvariantCulture makes "4.1" parse the same under any
                                    // locale; non-numeric text throws FormatException.
                                    FileVersion = decimal.Parse(attribute, CultureInfo.InvariantCulture);
                                    // A version newer than file_version is rejected. A version
                                    // older than newformat_version ends the load with historyList
                                    // untouched, and so does a missing attribute (version 1).
                                    if (FileVersion > file_version)
                                    {
                                        throw new Exception("未サポート実況履歴ファイル");
                                    }
                                    else if (FileVersion < newformat_version)
                                    {
                                        return;
                                    }
                                }
                                else
                                {
                                    FileVersion = file_version_1;
                                    return;
                                }
                            }
                            else if (XMLReader.LocalName.Equals("category"))
                            {
                                attribute = XMLReader.GetAttribute("name");
                                // A blank or whitespace-only name is rejected, and the stored name
                                // keeps any surrounding spaces.
                                if (attribute == null || attribute.Trim().Length == 0)
                                {
                                    throw new Exception("name不正");
                                }
                                // The new category is linked to its enclosing open category and
                                // then pushed. It joins the parent's childs only when it closes.
                                category = new RealiveHistory(attribute);
                                if (categoryList.Count > 0)
                                {
                                    category.category = categoryList[categoryList.Count - 1];
                                }
                                categoryList.Add(category);
                            }
                            else if (XMLReader.LocalName.Equals("history"))
                            {
                                realiveHistory = new RealiveHistory();
                                attribute = XMLReader.GetAttribute("id");
                                // Each required attribute (id, name, filename) must be present and
                                // non-blank, and its value is stored untrimmed.
                                if (attribute == null || attribute.Trim().Length == 0)
                                {
                                    throw new Exception("id不正");
                                }
                                realiveHistory.historyId = attribute;

                                attribute = XMLReader.GetAttribute("name");
                                if (attribute == null || attribute.Trim().Length == 0)
                                {
                                    throw new Exception("name不正");
                                }
                                realiveHistory.realiveInfo = new RealiveInfo();
                                realiveHistory.realiveInfo.RealiveName = attribute;

                                if (categoryList.Count > 0)
                                {
                                    realiveHistory.category = categoryList[categoryList.Count - 1];
                                }

                                attribute = XMLReader.GetAttribute("filename");
                                if (attribute == null || attribute.Trim().Length == 0)
                                {
                                    throw new Exception("filename不正");
                                }
                                realiveHistory.historyFileName = attribute;

                                // type is required and must match realivetype_normal or
                                // realivetype_tcnote exactly; any other value throws Code063 and a
                                // missing one throws Code064.
                                attribute = XMLReader.GetAttribute("type");
                                if (attribute != null)
                                {
                                    if (realivetype_normal.Equals(attribute))
                                    {
                                        realiveHistory.realiveInfo.realiveType = RealiveType.normal;
                                    }
                                    else if (realivetype_tcnote.Equals(attribute))
                                    {
                                        realiveHistory.realiveInfo.realiveType = RealiveType.tcnote;
                                    }
                                    else
                                    {
                                        throw new Exception("実況履歴ファイル不正(Code063)");
                                    }
                                }
                                else
                                {
                                    throw new Exception("実況履歴ファイル不正(Code064)");
                                }

                                if (realiveHistory.realiveInfo.realiveType == RealiveType.tcnote)
                                {
                                    // tcnoteid is required only for tcnote entries. Only null is
                                    // rejected, so an empty value is accepted.
                                    attribute = XMLReader.GetAttribute("tcnoteid");
                                    if (attribute == null)
                                    {
                                        throw new Exception("実況履歴ファイル不正(Code065)");
                                    }
                                    else
                                    {
                                        realiveHistory.realiveInfo.tcNoteId = attribute;
                                    }
                                }


                                // The history is attached immediately, before its end tag, to the
                                // innermost open category or to the top level.
                                if (categoryList.Count == 0)
                                {
                                    historyList.Add(realiveHistory);
                                }
                                else
                                {
                                    categoryList[categoryList.Count - 1].childs.Add(realiveHistory);
                                }
                            }
                            // A self-closing element produces no EndElement node, so its depth is
                            // undone here. For a category, the close-and-attach step from the
                            // EndElement branch is repeated, so an empty category is pushed above
                            // and popped again at once.
                            if (XMLReader.IsEmptyElement)
                            {
                                nCount--;
                                if (XMLReader.LocalName.Equals("history"))
                                {
                                    realiveHistory = null;
                                }
                                else if (XMLReader.LocalName.Equals("category"))
                                {
                                    category = categoryList[categoryList.Count - 1];
                                    categoryList.Remove(category);
                                    if (categoryList.Count == 0)
                                    {
                                        historyList.Add(category);
                                    }
                                    else
                                    {
                                        categoryList[categoryList.Count - 1].childs.Add(category);
                                    }
                                }


                            }
                            break;
                        case XmlNodeType.EndElement:
                            // Closing a category pops it and attaches it to the next open
                            // category, or to historyList when none remain. Closing historylist
                            // only lowers the depth.
                            if (XMLReader.LocalName.Equals("history"))
                            {
                                realiveHistory = null;
                            }
                            else if (XMLReader.LocalName.Equals("category"))
                            {
                                category = categoryList[categoryList.Count - 1];
                                categoryList.Remove(category);
                                if (categoryList.Count == 0)
                                {
                                    historyList.Add(category);
                                }
                                else
                                {
                                    categoryList[categoryList.Count - 1].childs.Add(category);
                                }
                            }

                            nCount--;
                            break;
                    }
                }
            }
            finally
            {
                // Null when the file was missing or the reader could not be created.
                if (XMLReader != null)
                {
                    XMLReader.Close();
                }
            }
        }

        /// <summary>
        /// Returns true when the element at depth nCount is allowed, given categoryCount categories
        /// already open. Depth 1 must be historylist and depth 2 may be category. Otherwise the
        /// element must be a history or category exactly one level below the innermost open
        /// category, or below historylist when none is open.
        /// </summary>
        private bool checkElement4(XmlTextReader reader, int nCount, int categoryCount)
        {
            bool ret = false;
            switch (nCount)
            {
                case 1:
                    if (reader.LocalName.Equals("historylist"))
                    {
                        ret = true;
                    }
                    break;

                case 2:
                    if (reader.LocalName.Equals("category"))
                    {
                        ret = true;
                    }
                    break;
            }
            int nCount2 = 0;
            if (!ret)
            {
                // Example: inside two nested categories a history sits at depth 4, and 4 - 2 = 2
                // passes. A category at depth 1, or any element at depth 3 with no open category,
                // fails.
                nCount2 = nCount - categoryCount;
                if (nCount2 == 2)
                {
                    if (reader.LocalName.Equals("history") || reader.LocalName.Equals("category"))
                    {
                        ret = true;
                    }
                }
            }

            return ret;
        }

    }
}
