/*
 * Holds cookie parameters per board type and stores them as XML. Cookie2chInfo is one set of
 * values (HAP, PON, PREN and one extra name/value pair) tied to a domain, or with no domain for
 * the default set. Cookie2chList keeps one static instance per board type, built on the first
 * getInstance call, each with its own file name. LoadFile reads that file into the default entry
 * and the domain list, and SaveFile writes them back in the same layout: lib2ch containing default
 * and cookie elements, whose property children carry name and value.
 */
using System;
using System.Globalization;
using System.Collections.Generic;
using System.Text;
using System.IO;
using System.Xml;

namespace Quarivex.lib.lib2ch
{
  /// <summary>
  /// クッキーファイル情報クラス
  /// </summary>
  public class Cookie2chInfo
  {
    // ドメイン名（未指定の場合はデフォルト値）
    private String stDomain = null;
    /// <summary>
    /// Null is used for the default set. Add refuses entries with a null Domain, so such a set can
    /// only be held through defaultCookie.
    /// </summary>
    public String Domain { get { return stDomain; } set { stDomain = value; } }

    // HAP
    private String stHap = null;
    public String Hap { get { return stHap; } set { stHap = value; } }

    // PON
    private String stPon= null;
    public String Pon { get { return stPon; } set { stPon = value; } }

    // PREN
    private String stPren = null;
    public String Pren { get { return stPren; } set { stPren = value; } }

    // 上記以外に必要なパラメータ値
    private String stParamName = null;
    /// <summary>
    /// Only one extra pair is kept; when a file has several property names other than HAP, PON and
    /// PREN, the last one read wins.
    /// </summary>
    public String ParamName { get { return stParamName; } set { stParamName = value; } }
    private String stParamValue = null;
    public String ParamValue { get { return stParamValue; } set { stParamValue = value; } }

    // 掲示板種別
    private Board2chType stBoardType;
    public Board2chType boardType { get { return stBoardType; } set { stBoardType = value; } }

    /// <summary>
    /// 引数なしのコンストラクタ
    /// </summary>
    public Cookie2chInfo()
    {
      Domain = null;
      Hap = null;
      Pon = null;
      Pren = null;
      ParamName = null;
      ParamValue = null;
    }
  }

  // 接続先掲示板ごとのクッキーリストを保持するクラス
  // 掲示板種別を指定するとその掲示板用のクッキーリストを返す
  public class Cookie2chList
  {
    // ファイル名
    public const String COOKIE_FILE_NET = "cookie2ch.xml";
    public const String COOKIE_FILE_SC = "cookie2chsc.xml";
    public const String COOKIE_FILE_OPEN = "cookieopen2ch.xml";

    // HAPのパラメータ名
    public const String PARAM_HAP = "HAP";
    // PONのパラメータ名
    public const String PARAM_PON = "PON";
    // PRENのパラメータ名
    public const String PARAM_PREN = "PREN";

    // 静的なフィールド（cookie情報リスト）
    private static List<Cookie2chList> cookie2chList;

    // このクッキー情報のファイルバージョン
    private decimal FileVersion;

    /// <summary>
    /// 掲示板種類ごとのクッキーリストを作成する
    /// </summary>
    public static void createCookieList()
    {
      // Replaces any existing list, creating fresh, empty lists for net, sc and open with their
      // file names. The names are relative, so they resolve against the process's current
      // directory.
      cookie2chList = new List<Cookie2chList>();

      Cookie2chList tempList = new Cookie2chList(Board2chType.net);
      tempList.fileName = COOKIE_FILE_NET;
      cookie2chList.Add(tempList);

      tempList = new Cookie2chList(Board2chType.sc);
      tempList.fileName = COOKIE_FILE_SC;
      cookie2chList.Add(tempList);

      tempList = new Cookie2chList(Board2chType.open);
      tempList.fileName = COOKIE_FILE_OPEN;
      cookie2chList.Add(tempList);
    }

    /// <summary>
    /// 掲示板種別を指定してその掲示板用のクッキーリストを返す
    /// </summary>
    /// <param name="boardType"></param>
    /// <returns></returns>
    public static Cookie2chList getInstance(Board2chType boardType)
    {
      Cookie2chList retList = null;

      // The lists are built on the first call. Later calls return the same instances, so loaded
      // data is shared by every caller asking for the same board type.
      if (cookie2chList == null)
      {
        createCookieList();
      }

      foreach (Cookie2chList cookieList in cookie2chList)
      {
        if (cookieList.boardType == boardType)
        {
          retList = cookieList;
          break;
        }
      }
      // The result is null when boardType has no list, that is, for any value other than net, sc
      // or open.
      return retList;
    }

    /// <summary>
    /// ファイル名
    /// </summary>
    private String stfileName = null;
    public String fileName
    {
      get { return stfileName; }
      set { stfileName = value; }
    }

    // 既定値を保持
    private Cookie2chInfo stDefaultCookie = null;
    public Cookie2chInfo defaultCookie
    {
      get { return stDefaultCookie; }
      set { stDefaultCookie = value; }
    }

    /// <summary>
    /// ドメイン情報（というかほんとはcookie全体を保持するリスト）
    /// </summary>
    private List<Cookie2chInfo> stCookieList;

    /// <summary>
    /// Cookie件数
    /// </summary>
    public int count
    {
      // Counts only domain entries; the default set is not included.
      get { return this.stCookieList.Count; }
    }

    /// <summary>
    /// 添字でアクセスさせる
    /// </summary>
    /// <param name="nIndex"></param>
    /// <returns></returns>
    public Cookie2chInfo this[int nIndex]
    {
      get
      {
        // Throws ArgumentOutOfRangeException for an index outside 0 to count-1.
        return stCookieList[nIndex];
      }
    }

    /// <summary>
    /// ドメイン名でアクセスさせる
    /// </summary>
    /// <param name="domain"></param>
    /// <returns></returns>
    public Cookie2chInfo this[String domain]
    {
      get
      {
        // Linear search by exact, case-sensitive match on Domain. The first match wins, and null
        // means no entry has that domain.
        Cookie2chInfo cookieInfo = null;
        foreach (Cookie2chInfo item in stCookieList)
        {
          if (item.Domain.Equals(domain))
          {
            cookieInfo = item;
            break;
          }
        }
        return cookieInfo;
      }
    }

    /// <summary>
    /// 掲示板種類
    /// </summary>
    private Board2chType boardType;

    /// <summary>
    /// コンストラクタ
    /// </summary>
    private Cookie2chList(Board2chType boardType)
    {
      stCookieList = new List<Cookie2chInfo>();
      defaultCookie = null;
      this.boardType = boardType;
    }

    /// <summary>
    /// cookieファイル読み込み処理
    /// </summary>
    /// <returns></returns>
    public void LoadFile()
    {
      // nCount is the current element depth. It goes up on each start tag and down on each end tag
      // or empty element, so checkElement can require lib2ch at depth 1, cookie or default at 2,
      // and property at 3.
      int nCount = 0;
      String stAttribute;
      Cookie2chInfo stItem = null;
      XmlTextReader reader = null;
      try
      {
        // A missing file leaves the current contents unchanged and is not an error. Entries read
        // are appended, and nothing held before is cleared.
        if (!File.Exists(this.fileName))
        {
          return;
        }
        reader = new XmlTextReader(this.fileName);
        reader.XmlResolver = null;
        // Consumes the first node before the loop so that it is not counted; in files written by
        // SaveFile this is the XML declaration.
        reader.Read();
        while (reader.Read())
        {
          // 要素ノードの場合
          if (reader.NodeType == XmlNodeType.Element)
          {
            nCount++;
            // Any element at an unexpected depth aborts the load with an exception, for example a
            // property directly under lib2ch or anything nested under a property. Entries already
            // added stay in the list.
            if (!checkElement(reader, nCount))
            {
              throw new Exception("2ch設定ファイル不正");
            }
            if (reader.LocalName.Equals("lib2ch"))
            {
              stAttribute = reader.GetAttribute("version");
              if (stAttribute != null && stAttribute.Length > 0)
              {
                // The invariant culture keeps "1.0" readable whatever decimal separator the
                // current culture uses; a missing or empty attribute counts as version 1.
                FileVersion = decimal.Parse(stAttribute, CultureInfo.InvariantCulture);
              }
              else
              {
                FileVersion = 1;
              }
            }
            else if (reader.LocalName.Equals("default"))
            {
              stItem = new Cookie2chInfo();
              stItem.Domain = null;
              // 中身のない要素には終了要素が来ないので、ここで登録する
              if (reader.IsEmptyElement)
              {
                this.defaultCookie = stItem;
                stItem = null;
              }
            }
            else if (reader.LocalName.Equals("cookie"))
            {
              stItem = new Cookie2chInfo();
              stAttribute = reader.GetAttribute("domain");
              stItem.Domain = stAttribute;
              // As with default, an empty cookie element gets no end tag, so it is added here with
              // its domain but no values.
              if (reader.IsEmptyElement)
              {
                this.stCookieList.Add(stItem);
                stItem = null;
              }
            }
            else if (reader.LocalName.Equals("property"))
            {
              // ドメイン名が記録されていない時
              if (stItem == null)
              {
                // Rejects a property outside any open default or cookie element, for example one
                // that follows an empty element that has already been committed.
                throw new Exception("2ch設定ファイル不正");
              }
              stAttribute = reader.GetAttribute("name");
              if (Cookie2chList.PARAM_HAP.Equals(stAttribute))
              {
                stItem.Hap = reader.GetAttribute("value");
              }
              else if (Cookie2chList.PARAM_PON.Equals(stAttribute))
              {
                stItem.Pon = reader.GetAttribute("value");
              }
              else if (Cookie2chList.PARAM_PREN.Equals(stAttribute))
              {
                stItem.Pren = reader.GetAttribute("value");
              }
              else
              {
                stItem.ParamName = stAttribute;
                stItem.ParamValue = reader.GetAttribute("value");
              }
            }
            // 空要素の場合
            if (reader.IsEmptyElement)
            {
              // Empty elements produce no EndElement node, so the depth is undone here to keep it
              // balanced.
              nCount--;
            }
          }
          // 要素終了の場合
          else if (reader.NodeType == XmlNodeType.EndElement)
          {
            if (reader.LocalName.Equals("cookie"))
            {
              // Non-empty cookie and default elements are committed only at their end tag, after
              // all their properties have been read.
              this.stCookieList.Add(stItem);
              stItem = null;
            }
            else if (reader.LocalName.Equals("default"))
            {
              this.defaultCookie = stItem;
              stItem = null;
            }
            nCount--;
          }
        }
      }
      finally
      {
        if (reader != null)
        {
          reader.Close();
        }
      }
    }

    /// <summary>
    /// 要素を構成のチェック
    /// </summary>
    /// <param name="reader"></param>
    /// <returns></returns>
    private Boolean checkElement(XmlTextReader reader, int nCount)
    {
      Boolean ret = false;

      // Any depth other than 1, 2 or 3 fails.
      switch (nCount)
      {
        case 1:
          if (reader.LocalName.Equals("lib2ch"))
          {
            ret = true;
          }
          break;
        case 2:
          if (reader.LocalName.Equals("cookie") || reader.LocalName.Equals("default"))
          {
            ret = true;
          }
          break;
        case 3:
          if (reader.LocalName.Equals("property"))
          {
            ret = true;
          }
          break;
      }
      return ret;
    }

    /// <summary>
    /// ファイル保存処理
    /// </summary>
    /// <returns></returns>
    public void SaveFile()
    {
      // Writes to the same relative fileName that LoadFile reads, replacing any existing file.
      FileSave(this.stfileName);
    }

    /// <summary>
    /// ファイル保存処理
    /// </summary>
    /// <param name="stFileName"></param>
    private void FileSave(String stFileName)
    {
      XmlTextWriter tempWriter = null;
      try
      {
        tempWriter = new XmlTextWriter(stFileName, Encoding.UTF8);
        tempWriter.Formatting = Formatting.Indented;
        // Passing true writes standalone="yes" into the declaration.
        tempWriter.WriteStartDocument(true);
        tempWriter.WriteStartElement("lib2ch");
        // Always writes version 1.0, whatever version was loaded.
        tempWriter.WriteAttributeString("version", "1.0");

        // The default block is written before the cookie entries. Null fields produce no property
        // element, so they load back as null.
        if (this.defaultCookie != null)
        {
          tempWriter.WriteStartElement("default");
          if (this.defaultCookie.Hap != null)
          {
            tempWriter.WriteStartElement("property");
            tempWriter.WriteAttributeString("name", Cookie2chList.PARAM_HAP);
            tempWriter.WriteAttributeString("value", this.defaultCookie.Hap);
            tempWriter.WriteEndElement();
          }
          if (this.defaultCookie.Pon != null)
          {
            tempWriter.WriteStartElement("property");
            tempWriter.WriteAttributeString("name", Cookie2chList.PARAM_PON);
            tempWriter.WriteAttributeString("value", this.defaultCookie.Pon);
            tempWriter.WriteEndElement();
          }
          if (this.defaultCookie.Pren != null)
          {
            tempWriter.WriteStartElement("property");
            tempWriter.WriteAttributeString("name", Cookie2chList.PARAM_PREN);
            tempWriter.WriteAttributeString("value", this.defaultCookie.Pren);
            tempWriter.WriteEndElement();
          }
          // The extra pair is written under its own name. LoadFile reads it back into ParamName
          // unless that name is HAP, PON or PREN, in which case the value lands in that field
          // instead.
          if (this.defaultCookie.ParamName != null)
          {
            tempWriter.WriteStartElement("property");
            tempWriter.WriteAttributeString("name", this.defaultCookie.ParamName);
            tempWriter.WriteAttributeString("value", this.defaultCookie.ParamValue);
            tempWriter.WriteEndElement();
          }
          tempWriter.WriteEndElement();
        }

        foreach (Cookie2chInfo cookieInfo in stCookieList)
        {
          tempWriter.WriteStartElement("cookie");
          tempWriter.WriteAttributeString("domain", cookieInfo.Domain);
          if (cookieInfo.Hap != null)
          {
            tempWriter.WriteStartElement("property");
            tempWriter.WriteAttributeString("name", Cookie2chList.PARAM_HAP);
            tempWriter.WriteAttributeString("value", cookieInfo.Hap);
            tempWriter.WriteEndElement();
          }
          if (cookieInfo.Pon != null)
          {
            tempWriter.WriteStartElement("property");
            tempWriter.WriteAttributeString("name", Cookie2chList.PARAM_PON);
            tempWriter.WriteAttributeString("value", cookieInfo.Pon);
            tempWriter.WriteEndElement();
          }
          if (cookieInfo.Pren != null)
          {
            tempWriter.WriteStartElement("property");
            tempWriter.WriteAttributeString("name", Cookie2chList.PARAM_PREN);
            tempWriter.WriteAttributeString("value", cookieInfo.Pren);
            tempWriter.WriteEndElement();
          }
          if (cookieInfo.ParamName != null)
          {
            tempWriter.WriteStartElement("property");
            tempWriter.WriteAttributeString("name", cookieInfo.ParamName);
            tempWriter.WriteAttributeString("value", cookieInfo.ParamValue);
            tempWriter.WriteEndElement();
          }
          tempWriter.WriteEndElement();
        }

        tempWriter.WriteEndElement();
      }
      finally
      {
        if (tempWriter != null)
        {
          // Flushing before Close sends the buffered XML to the file even when writing stopped
          // partway through with an exception; the document may then be incomplete.
          tempWriter.Flush();
          tempWriter.Close();
        }
      }
    }

    /// <summary>
    /// cookie情報を追加
    /// </summary>
    /// <param name="cookie2chInfo"></param>
    public void Add(Cookie2chInfo cookie2chInfo)
    {
      // Keeps the domain list free of the no-domain default set. The check does not look for an
      // existing entry with the same domain, so duplicates are accepted, and the domain indexer
      // returns the first one.
      if (cookie2chInfo.Domain == null)
      {
        throw new Exception("このクッキー情報は追加できません。");
      }
      this.stCookieList.Add(cookie2chInfo);
    }
  }
}
