/*
 * Fixed strings for reading board menus: three menu page addresses, host fragments that tell board
 * families apart, regular expressions for the menu HTML, and short type codes.
 */
namespace Quarivex.lib.lib2ch
{
    public class Lib2chConstants
    {
        //接続に使用するURI
        public const string URI_MENU2CH_NET = "http://menu.2ch.net/bbsmenu.html";
        public const string URI_MENU2CH_SC = "http://menu.2ch.sc/bbsmenu.html";
        public const string URI_MENUOPEN2CH = "http://menu.open2ch.net/bbsmenu.html";

        //生成するBoardInfoに使用する文字列
        public const string URI_PATTERN_2CH_NET = "2ch.net";
        public const string URI_PATTERN_2CH_SC = "2ch.sc";
        /// <summary>
        /// This fragment contains URI_PATTERN_2CH_NET as a substring. A plain substring test
        /// against that pattern also matches these hosts, so the order of the tests decides the
        /// result.
        /// </summary>
        public const string URI_PATTERN_OPEN2CH = "open2ch.net";
        public const string URI_PATTERN_BBSPINK = "bbspink.com";
        public const string URI_PATTERN_MACHIBBS = "machi.to";

        /// <summary>
        /// On "&lt;BR&gt;&lt;BR&gt;&lt;B&gt;News&lt;/B&gt;&lt;BR&gt;", categoryName captures
        /// "News".
        /// </summary>
        public const string MENU_PATTERN_CATEGORY = @"<BR><BR><B>(?<categoryName>.*)</B><BR>";
        /// <summary>
        /// On "&lt;A HREF=board/&gt;Board&lt;/A&gt;", url captures "board/" and boardText captures
        /// "Board". The url group is greedy, so it stops at the last "&gt;" that still leaves a
        /// closing &lt;/A&gt; to match.
        /// </summary>
        public const string MENU_PATTERN_URI = @"<A HREF=(?<url>.*)>(?<boardText>.*)</A>";

        public const string BOARD_TYPESTR_NET = "net";
        public const string BOARD_TYPESTR_SC = "sc";
        public const string BOARD_TYPESTR_OPEN = "open";
    }
}
