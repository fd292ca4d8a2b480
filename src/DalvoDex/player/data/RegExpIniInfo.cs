/*
 * Holds nine regular-expression strings, each with a built-in default pattern, and reads or writes
 * them as keys in the regExpression section of an ini file given by path. The constructor sets
 * every property to its default. loadIniInfo then overwrites each property with the value from the
 * file, passing the same default so that a missing key still yields the built-in pattern. fileSave
 * writes all nine back without conditions.
 */
using System.Text;
using DalvoDex.player.utils;

namespace DalvoDex.player.data
{
    /// <summary>
    /// 正規表現iniファイル情報
    /// </summary>
    public class RegExpIniInfo
    {
        /// <summary>himawariGroupId</summary>
        public string himawariGroupId { get; set; }
        /// <summary>himawariGetKey</summary>
        public string himawariGetKey { get; set; }
        /// <summary>momoGetCount</summary>
        public string momoGetCount { get; set; }
        /// <summary>momoGetComment</summary>
        public string momoGetComment { get; set; }
        /// <summary>momoTagPattern</summary>
        public string momoTagPattern { get; set; }
        /// <summary>nicoPlayer</summary>
        public string nicoPlayer { get; set; }
        /// <summary>sayMoveCount</summary>
        public string sayMoveCount { get; set; }
        /// <summary>sayMoveTagInfo</summary>
        public string sayMoveTagInfo { get; set; }
        /// <summary>sayMoveTagPattern</summary>
        public string sayMoveTagPattern { get; set; }

        /// <summary>himawariGroupIdデフォルト値</summary>
        private const string default_himawariGroupId = "\\<input\\s+type=\"hidden\"\\s+name=\"group_id\"\\s+value=\"(?<groupId>[0-9,]*)\"\\>";
        /// <summary>himawariGetKeyデフォルト値</summary>
        private const string default_himawariGetKey = "\\<input\\s+type=\"hidden\"\\s+name=\"key\"\\s+value=\"(?<key>[0-9]*)\">";
        /// <summary>momoGetCountデフォルト値</summary>
        private const string default_momoGetCount = "閲覧数：</b>(?<playCount>[0-9]+)";
        /// <summary>momoGetCommentデフォルト値</summary>
        private const string default_momoGetComment = "コメント数：</b>(?<commentCount>[0-9]+)";
        /// <summary>momoTagPatternデフォルト値</summary>
        private const string default_momoTagPattern = "<a href=\"http://momovideo.net/lists/search/video/tagword[^\"]*\\\">(?<tag>[^<]*)</a>";
        /// <summary>nicoPlayerデフォルト値</summary>
        private const string default_nicoPlayer = "http://res.nimg.jp/swf/player/nicoplayer.swf\\?ts=(?<playerId>[0-9]+)";
        /// <summary>sayMoveCountデフォルト値</summary>
        private const string default_sayMoveCount = "<b>再生:</b>(?<playCount>[0-9]+)\\s+<b>コメント:</b>(?<commentCount>[0-9]+)\\s+<b>";
        /// <summary>sayMoveTagInfoデフォルト値</summary>
        private const string default_sayMoveTagInfo = "<div\\sid=\"tag_info\"><b>登録タグ:</b>(?<tagInfo>.*)</div><!--\\s/tag_info\\s-->";
        /// <summary>sayMoveTagPatternデフォルト値</summary>
        private const string default_sayMoveTagPattern = "<a\\shref=\"(?<tagUrl>[^\"]*)\"\\sstyle=\"color:#000000;\">(?<tagName>[^<]*)</a>";

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public RegExpIniInfo()
        {
            // The defaults make the patterns usable even when loadIniInfo is never called or the
            // file has no regExpression section.
            himawariGroupId = default_himawariGroupId;
            himawariGetKey = default_himawariGetKey;
            momoGetCount = default_momoGetCount;
            momoGetComment = default_momoGetComment;
            momoTagPattern = default_momoTagPattern;
            nicoPlayer = default_nicoPlayer;
            sayMoveCount = default_sayMoveCount;
            sayMoveTagInfo = default_sayMoveTagInfo;
            sayMoveTagPattern = default_sayMoveTagPattern;
        }

        /// <summary>
        /// ファイルからiniファイル情報を読み込む
        /// </summary>
        public void loadIniInfo(string iniFileName)
        {
            int len;
            // A single 4096-character buffer is reused for all nine keys and cleared before each
            // later read, so values never run together.
            StringBuilder stringBuilder = new StringBuilder(4096);

            // himawariGroupId
            len = (int)WinApiUtils.GetPrivateProfileString("regExpression", "himawariGroupId", default_himawariGroupId, stringBuilder, 4096, iniFileName);
            // Because the default is passed in, len is 0 only when the key exists with an empty
            // value, and the property then keeps its current pattern.
            if (len > 0)
            {
                // ToString(0, len) takes exactly the len characters reported by the read, so a
                // 40-character value gives a 40-character pattern.
                himawariGroupId = stringBuilder.ToString(0, len);
            }

            // himawariGetKey
            stringBuilder.Clear();
            len = (int)WinApiUtils.GetPrivateProfileString("regExpression", "himawariGetKey", default_himawariGetKey, stringBuilder, 4096, iniFileName);
            if (len > 0)
            {
                himawariGetKey = stringBuilder.ToString(0, len);
            }
             
            // momoGetCount
            stringBuilder.Clear();
            len = (int)WinApiUtils.GetPrivateProfileString("regExpression", "momoGetCount", default_momoGetCount, stringBuilder, 4096, iniFileName);
            if (len > 0)
            {
                // For this key and the ones after it, the whole builder text is taken with
                // ToString() rather than being cut to len.
                momoGetCount = stringBuilder.ToString();
            }

            // momoGetComment
            stringBuilder.Clear();
            len = (int)WinApiUtils.GetPrivateProfileString("regExpression", "momoGetComment", default_momoGetComment, stringBuilder, 4096, iniFileName);
            if (len > 0)
            {
                momoGetComment = stringBuilder.ToString();
            }

            // momoTagPattern
            stringBuilder.Clear();
            // A missing key falls back to the constant default, so a file that sets only some
            // patterns still gives a full set of nine.
            len = (int)WinApiUtils.GetPrivateProfileString("regExpression", "momoTagPattern", default_momoTagPattern, stringBuilder, 4096, iniFileName);
            if (len > 0)
            {
                momoTagPattern = stringBuilder.ToString();
            }

            // nicoPlayer
            stringBuilder.Clear();
            len = (int)WinApiUtils.GetPrivateProfileString("regExpression", "nicoPlayer", default_nicoPlayer, stringBuilder, 4096, iniFileName);
            if (len > 0)
            {
                nicoPlayer = stringBuilder.ToString();
            }

            // sayMoveCount
            stringBuilder.Clear();
            len = (int)WinApiUtils.GetPrivateProfileString("regExpression", "sayMoveCount", default_sayMoveCount, stringBuilder, 4096, iniFileName);
            if (len > 0)
            {
                sayMoveCount = stringBuilder.ToString();
            }

            // sayMoveTagInfo
            stringBuilder.Clear();
            len = (int)WinApiUtils.GetPrivateProfileString("regExpression", "sayMoveTagInfo", default_sayMoveTagInfo, stringBuilder, 4096, iniFileName);
            if (len > 0)
            {
                sayMoveTagInfo = stringBuilder.ToString();
            }

            // sayMoveTagPattern
            stringBuilder.Clear();
            // This is the last key read; fileSave writes the same nine keys in the same order.
            len = (int)WinApiUtils.GetPrivateProfileString("regExpression", "sayMoveTagPattern", default_sayMoveTagPattern, stringBuilder, 4096, iniFileName);
            if (len > 0)
            {
                sayMoveTagPattern = stringBuilder.ToString();
            }
        }

        /// <summary>
        /// ファイルへiniファイル情報を保存
        /// </summary>
        public void fileSave(string iniFileName)
        {
            // himawariGroupId
            WinApiUtils.WritePrivateProfileString("regExpression", "himawariGroupId", himawariGroupId, iniFileName);
            // himawariGetKey
            WinApiUtils.WritePrivateProfileString("regExpression", "himawariGetKey", himawariGetKey, iniFileName);
            // momoGetCount
            WinApiUtils.WritePrivateProfileString("regExpression", "momoGetCount", momoGetCount, iniFileName);
            // momoGetComment
            WinApiUtils.WritePrivateProfileString("regExpression", "momoGetComment", momoGetComment, iniFileName);
            // momoTagPattern
            WinApiUtils.WritePrivateProfileString("regExpression", "momoTagPattern", momoTagPattern, iniFileName);
            // nicoPlayer
            WinApiUtils.WritePrivateProfileString("regExpression", "nicoPlayer", nicoPlayer, iniFileName);
            // sayMoveCount
            WinApiUtils.WritePrivateProfileString("regExpression", "sayMoveCount", sayMoveCount, iniFileName);
            // sayMoveTagInfo
            WinApiUtils.WritePrivateProfileString("regExpression", "sayMoveTagInfo", sayMoveTagInfo, iniFileName);
            // sayMoveTagPattern
            WinApiUtils.WritePrivateProfileString("regExpression", "sayMoveTagPattern", sayMoveTagPattern, iniFileName);
        }
    }
}
