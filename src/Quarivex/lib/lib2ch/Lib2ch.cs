/*
 * Downloads the bbsmenu.html page for the board type as Shift_JIS and turns it into categories,
 * each holding the board links whose URL contains that type's domain. Parsing goes line by line: a
 * category header line starts a new category, and a link line adds a board to the current one.
 */
using System;
using System.Text;
using System.Text.RegularExpressions;
using System.Collections.Generic;

namespace Quarivex.lib.lib2ch {
    /// <summary>
    /// 2ちゃんねるの板情報を取得する為のライブラリ
    /// </summary>
    public class Lib2ch {
        
        private static Regex regex_uri = new Regex("<A HREF=(?<url>.*)>(?<boardText>.*)</A>");
        private static Regex regex_category = new Regex("<BR><BR><B>(?<categoryName>.*)</B><BR>");

        public Board2chType boardType { get; set; }

        public Lib2ch(Board2chType boardType) {
            this.boardType = boardType;
        }

        /// <summary>
        /// 2ちゃんねる互換BBSの板一覧情報をListで返す。
        /// </summary>
        /// <returns>「２ちゃんねる」の各カテゴリーのボードリストが入ったList</returns>
        public List<Board2chInfo> getBoardInfoList() {
            String html = null;
            HttpUtils http = new HttpUtils(boardType);
            http.docEncode = Encoding.GetEncoding("shift_jis");

            // An unknown board type leaves html null, and parseMenu then fails on Split.
            switch (boardType) {
                case Board2chType.net: html = http.HttpGet("http://menu.2ch.net/bbsmenu.html");  break;
                case Board2chType.sc: html = http.HttpGet("http://menu.2ch.sc/bbsmenu.html");  break;
                case Board2chType.open: html = http.HttpGet("http://menu.open2ch.net/bbsmenu.html");  break;
            }
            return parseMenu(html);
        }

        /// <summary>
        /// このライブラリのバージョンを返す。
        /// </summary>
        /// <returns>ライブラリのバージョン</returns>
        public String version {
            get {
                return "1.0";
            }
        }

        /// <summary>
        /// A category is added only when the next header arrives or the input ends, and only if it
        /// holds at least one board; links seen before the first header are dropped.
        /// </summary>
        private List<Board2chInfo> parseMenu(String html) {
            List<Board2chInfo> ret = new List<Board2chInfo>();

            Board2chInfo categoryInfo = null;
            String[] splithtml = html.Split('\n');	// メニューの解析(行でドキュメントを分割したものの配列を取得）
            foreach (String line in splithtml) {
                Match m = regex_category.Match(line);					// カテゴリ部判別
                if (m.Success) {
                    // 板数が０だったらListに登録しない（ところてん方式）
                    if (categoryInfo != null && categoryInfo.boardList.Count > 0) {
                        ret.Add(categoryInfo);
                    }
                    categoryInfo = new Board2chInfo(m.Groups["categoryName"].ToString());
                } else {
                    // URL部判別
                    Match uriMatch = regex_uri.Match(line);
                    if (uriMatch.Success) {
                        String url = uriMatch.Groups["url"].ToString();		// 板のURL取得
                        String boardText = uriMatch.Groups["boardText"].ToString();
                        
                        String urlCheck = null;
                        switch (boardType) {
                            case Board2chType.net: urlCheck = "2ch.net"; break;
                            case Board2chType.sc: urlCheck = "2ch.sc"; break;
                            case Board2chType.open: urlCheck = "open2ch.net"; break;
                        }
                        
                        // IndexOf > 0 rejects a URL without the domain and also one that starts
                        // with it, such as "2ch.net/..."; links to other hosts are skipped.
                        if (url != null && url.IndexOf(urlCheck) > 0) {		//指定URLが入ってたんですが、もっとも最初に出てくる指定URLのところを決め打ちします。
                            if (categoryInfo != null) {
                                Board2chInfo boardInfo = new Board2chInfo(boardText, url, boardType);
                                categoryInfo.boardList.Add(boardInfo);
                            }
                        }
                    }

                }
            }
            if (categoryInfo != null && categoryInfo.boardList.Count > 0) {
                ret.Add(categoryInfo);
            }

            return ret;
        }
    }
}
