/*
 * A node of a board tree: either a category holding child boards (TYPE_CATEGORY) or a single board
 * with a name, base URL and board type (TYPE_BOARD). For a board, getThreadList fetches
 * subject.txt through a lazily created HttpUtils and splits it into lines. Every line that matches
 * the thread pattern becomes a ThreadListInfo, and the two-argument overload also filters by
 * title. clone copies the tree recursively.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Text.RegularExpressions;

namespace Quarivex.lib.lib2ch
{
  /// <summary>
  /// 掲示板情報クラス
  /// </summary>
  [Serializable]
  public class Board2chInfo
  {
    // 分類
    public const int TYPE_CATEGORY = 1;
    public const int TYPE_BOARD = 2;

    // 一覧取得用URL
    private const String URL_SUBJECT = "subject.txt";

    // スレ一覧正規表現パターン
    private const String THREAD_PATTERN_LIST = "(?<datFile>[0-9]*\\.dat)<>(?<threadTitle>.*)\\((?<threadCount>[0-9]*)\\)";

    // 掲示板分類
    private int stType;
    /// <summary>
    /// This is zero when the object is built by the parameterless constructor, which makes it
    /// neither kind: ToString then formats it as a board, and clone returns null.
    /// </summary>
    public int type
    {
      get { return stType; }
      private set { stType = value; }
    }
    private String stCategoryName;
    public String categoryName
    {
      get { return stCategoryName; }
      set { stCategoryName = value; }
    }
    // 掲示板リスト
    private List<Board2chInfo> typeList;
    /// <summary>
    /// boardList exists only for categories; it stays null on boards and on objects made by the
    /// parameterless constructor.
    /// </summary>
    public List<Board2chInfo> boardList
    {
      get { return typeList; }
      private set { typeList = value; }
    }

    // 板名
    private String stName;
    public String boardName
    {
      get { return stName; }
      set { stName = value; }
    }

    // 板URL
    private String stBoardUrl;
    public String boardUrl
    {
      get { return stBoardUrl; }
      set { stBoardUrl = value; }
    }

    // 掲示板種別
    private Board2chType stBoardType;
    public Board2chType boardType
    {
      get { return stBoardType; }
      set { stBoardType = value; }
    }

    // HTTP通信クラス
    [NonSerialized]
    private HttpUtils httpUtils;

    /// <summary>
    /// コンストラクタ
    /// </summary>
    public Board2chInfo()
    {
    }

    /// <summary>
    /// カテゴリ情報コンストラクタ
    /// </summary>
    /// <param name="categoryName"></param>
    public Board2chInfo(String categoryName)
    {
      this.categoryName = categoryName;
      this.boardList = new List<Board2chInfo>();
      this.type = TYPE_CATEGORY;
    }

    /// <summary>
    /// 掲示板情報コンストラクタ
    /// </summary>
    /// <param name="boardName"></param>
    /// <param name="url"></param>
    /// <param name="boardType"></param>
    public Board2chInfo(String boardName, String url, Board2chType boardType)
    {
      this.boardName = boardName;
      this.boardUrl = url;
      this.boardType = boardType;
      this.type = TYPE_BOARD;
    }

    /// <summary>
    /// オブジェクトの情報を返す
    /// </summary>
    /// <returns></returns>
    public override string ToString()
    {
      if (type == TYPE_CATEGORY)
      {
        return categoryName;
      }
      return boardName + "(" + boardUrl + ")";
    }

    /// <summary>
    /// 板の中のスレッド一覧を取得する
    /// </summary>
    /// <returns></returns>
    public List<ThreadListInfo> getThreadList()
    {
      List<ThreadListInfo> threadList = new List<ThreadListInfo>();

      // The file name is appended with no separator added, so any trailing slash must already be
      // part of boardUrl.
      String stUrl = boardUrl + URL_SUBJECT;

      createHttpUtils();

      String stResult = httpUtils.HttpGetThreadList(stUrl);

      // A trailing '\r' left by splitting on '\n' alone does not stop a match, because the pattern
      // has no end anchor.
      String[] stResults = stResult.Split('\n');

      foreach (String stLine in stResults)
      {
        // A line such as "123.dat<>Title (x)(45)" gives datFile "123.dat", threadCount 45 and
        // threadTitle "Title (x)". The greedy title group stops only before the last parenthesised
        // number, and lines that do not match are skipped.
        Match match = regex_thread.Match(stLine);
        if (match.Success)
        {
          String stThreadTitle = HttpUtils.htmlUnsanitise(match.Groups["threadTitle"].ToString());
          String stDatFile = match.Groups["datFile"].ToString();
          int nThreadCount = int.Parse(match.Groups["threadCount"].ToString());

          ThreadListInfo threadListInfo = new ThreadListInfo(this, stDatFile, stThreadTitle, nThreadCount);
          threadListInfo.boardType = this.boardType;
          threadList.Add(threadListInfo);
        }
      }
      return threadList;
    }

    /// <summary>
    /// 板の中のスレッド一覧を取得する
    /// </summary>
    /// <returns></returns>
    public List<ThreadListInfo> getThreadList(String searchStr, Boolean bRegExp)
    {
      Regex regex = null;

      List<ThreadListInfo> threadList = new List<ThreadListInfo>();

      String stUrl = boardUrl + URL_SUBJECT;

      createHttpUtils();

      String stResult = httpUtils.HttpGetThreadList(stUrl);

      String[] stResults = stResult.Split('\n');

      // The regex is built once, before the loop. An invalid pattern throws here, after the fetch
      // but before any line is examined.
      if (bRegExp)
      {
        regex = new Regex(searchStr);
      }
      foreach (String stLine in stResults)
      {
        Match match = regex_thread.Match(stLine);
        if (match.Success)
        {
          String stThreadTitle = HttpUtils.htmlUnsanitise(match.Groups["threadTitle"].ToString());
          String stDatFile = match.Groups["datFile"].ToString();
          int nThreadCount = int.Parse(match.Groups["threadCount"].ToString());

          Boolean bAdd = false;
          if (bRegExp)
          {
            Match match2 = regex.Match(stThreadTitle);
            if (match2.Success)
            {
              bAdd = true;
            }
          }
          else
          {
            // Without regex, a title is kept when it contains searchStr as a substring, so an
            // empty searchStr keeps every title.
            if (stThreadTitle.IndexOf(searchStr) != -1)
            {
              bAdd = true;
            }
          }
          if (bAdd)
          {
            ThreadListInfo threadListInfo = new ThreadListInfo(this, stDatFile, stThreadTitle, nThreadCount);
            threadListInfo.boardType = this.boardType;
            threadList.Add(threadListInfo);
          }
        }
      }
      return threadList;
    }

    /// <summary>
    /// 板が2ch、したらば兼用なので、HttpUtilsもそれぞれで指定
    /// </summary>
    private void createHttpUtils()
    {
      // The instance is created once per object and reused. Because the field is [NonSerialized],
      // a deserialized object gets a fresh one on its next fetch. The shift_jis setting applies to
      // this instance, which is used here only for thread lists.
      if (httpUtils == null)
      {
        httpUtils = new HttpUtils(boardType);

        // スレッド一覧のみ、SJISで取得
        httpUtils.docEncode = Encoding.GetEncoding("shift_jis");
      }
    }

    /// <summary>
    /// 深いコピー
    /// </summary>
    /// <returns></returns>
    public Board2chInfo clone()
    {
      Board2chInfo board2chInfo = null;

      // Category copies recurse through every child. Board copies carry name, URL and board type
      // but not httpUtils, so a copy creates its own on its first fetch.
      switch (type)
      {
        case TYPE_CATEGORY:
          board2chInfo = new Board2chInfo(categoryName);
          foreach (Board2chInfo info in boardList)
          {
            Board2chInfo tempInfo = info.clone();
            board2chInfo.boardList.Add(tempInfo);
          }
          break;
        case TYPE_BOARD:
          board2chInfo = new Board2chInfo(boardName, boardUrl, boardType);
          break;
      }

      return board2chInfo;
    }

    // 正規表現オブジェクト
    private static Regex regex_thread = new Regex(THREAD_PATTERN_LIST);
  }
}
