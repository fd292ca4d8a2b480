/*
 * One post of a thread: number, name, mail, raw date text, ID, BE ID and body. The board type is
 * copied from the owning ThreadInfo at construction. The date property turns the raw text into a
 * DateTime, and ToString gives a short preview.
 */
using System;
using System.Linq;
using System.Text;

namespace Quarivex.lib.lib2ch
{
  /// <summary>
  /// スレ記事情報
  /// </summary>
  [Serializable]
  public class ArticleInfo
  {
    // スレによって指定された記事名
    private String stArticleName;
    public String articleName
    {
      get { return stArticleName; }
      set { stArticleName = value; }
    }

    // スレ情報
    private ThreadInfo stThreadInfo;
    public ThreadInfo threadInfo
    {
      get { return stThreadInfo; }
      private set { stThreadInfo = value; }
    }

    // メール
    private String stMail;
    public String mail
    {
      get { return stMail; }
      set { stMail = value; }
    }

    // 日付
    private String stDate;
    public String dateStr
    {
      get { return stDate; }
      set { stDate = value; }
    }

    // 掲示板種別
    private Board2chType type;
    public Board2chType boardType
    {
      get { return type; }
      set { type = value; }
    }

    // 日時
    public DateTime date
    {
      get
      {
        StringBuilder sb = new StringBuilder();

        // The weekday in parentheses is cut out by joining the text before the first "(", a space,
        // and the text after the first ")", so "D(w) T" becomes "D  T" before parsing. Text
        // without "(" is parsed unchanged, and text DateTime.Parse cannot read throws
        // FormatException.
        int nIndex = dateStr.IndexOf("(");
        // 曜日のない日付はそのまま読む
        if (nIndex == -1)
        {
          return DateTime.Parse(dateStr);
        }
        sb.Append(dateStr.Substring(0, nIndex)).Append(" ");
        nIndex = dateStr.IndexOf(")");
        sb.Append(dateStr.Substring(nIndex + 1));
        return DateTime.Parse(sb.ToString());
      }
    }

    // ID
    private String stId;
    public String id
    {
      get { return stId; }
      set { stId = value; }
    }

    // BEのID
    private String stBeId;
    public String beId
    {
      get { return stBeId; }
      set { stBeId = value; }
    }

    // 記事内容
    private String stContents;
    public String contents
    {
      get { return stContents; }
      set { stContents = value; }
    }

    // 記事番号
    private int stNo;
    public int no
    {
      get { return stNo; }
      set { stNo = value; }
    }

    /// <summary>
    /// コンストラクタ
    /// </summary>
    public ArticleInfo(ThreadInfo threadInfo)
    {
      this.threadInfo = threadInfo;
      // threadInfo must not be null, since its boardType is read here.
      this.boardType = threadInfo.boardType;
    }

    /// <summary>
    /// 記事情報テキスト
    /// </summary>
    /// <returns></returns>
    public override string ToString()
    {
      StringBuilder sb = new StringBuilder();
      sb.Append(no).Append(":");
      // The preview holds at most 50 characters of the body; post 5 with an 80-character body
      // gives "5:" plus its first 50 characters. contents must be set before this is called.
      if (contents.Length <= 50)
      {
        sb.Append(contents);
      }
      else
      {
        sb.Append(contents.Substring(0, 50));
      }

      return sb.ToString();
    }
  }
}
