/*
 * Checks how saved live histories turn into player comments and how comments are filtered and
 * moved in time. loadHistory writes a log file, a history file and an index for one source kind
 * and loads them through RealiveHistoryList2; load feeds the result to a RealivePortal with a
 * 1000-comment cap and a backShift of 100. The other tests call the NG checks of the options, the
 * favorite, the NG file and each source kind, the penalty-out logic, and the vpos shift rules
 * directly, on comments built by chat. loadHistory is internal so that MainProgramTests and
 * PlayerTests build their histories the same way.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using Xunit;

using Quarivex.lib.lib2ch;
using Quarivex.lib.twitter;
using DalvoDex.overlay.data;
using DalvoDex.overlay.NicoLiveAPI;
using DalvoDex.overlay.utils;
using DalvoDex.player.core;
using DalvoDex.player.data;
using DalvoDex.player.utils;

namespace DalvoDex.Tests
{
    /// <summary>実況履歴のコメント、NG、ペナルティ外出し、コメント時差</summary>
    public class PortalTests
    {
        /// <summary>
        /// Live start written into every history; a kept comment's vpos is its offset from this
        /// moment in hundredths of a second.
        /// </summary>
        static readonly DateTime start = new DateTime(2024, 1, 1, 12, 0, 0);

        /// <summary>種類ごとの実況履歴ファイル(NG: idがbad、本文にspam)</summary>
        internal static RealiveHistory loadHistory(string dir, string media, string fileType, string logName, string log)
        {
            // The log is written first because the history file stores the path it returns.
            string logFile = TestUtil.write(dir, logName, log);
            // Any media value other than 2ch and twitter gives the nicojk source block.
            string mediaXml = media == "2ch" ? "<livemedia type=\"2ch\" boardtype=\"sc\"><live2ch regexp=\"False\" threadname=\"t\" boardname=\"b\" boardurl=\"http://host/board/\"/></livemedia>"
                : media == "twitter" ? "<livemedia type=\"twitter\"><twitter hash=\"#t\"/></livemedia>"
                : "<livemedia type=\"nicojk\"><niconico type=\"tv\" id=\"1\" no=\"1\" name=\"n\" videoId=\"v\"/></livemedia>";
            // Every history gets id H1, this live start, one log file of the given type, and two
            // NG entries: id bad, and the regular expression sp.m on comment text, which matches
            // spam.
            string file = TestUtil.write(dir, media + ".xml", "<?xml version=\"1.0\" encoding=\"utf-8\"?><history version=\"4.0\" id=\"H1\">"
                + "<dalvodex id=\"R1\" name=\"S\" type=\"normal\"><realive setdate=\"False\" date=\"2024/01/01 12:00:00\" isEndDate=\"False\"/>" + mediaXml + "</dalvodex>"
                + "<live start=\"" + start.ToString("yyyy/MM/dd HH:mm:ss") + "\" end=\"2024/01/01 13:00:00\"/>"
                + "<filelist filetype=\"" + fileType + "\"><file index=\"1\" name=\"" + logFile + "\"/></filelist>"
                + "<optionInfo><NGList><NGInfo type=\"id\" text=\"bad\" regexp=\"False\"/><NGInfo type=\"comment\" text=\"sp.m\" regexp=\"True\"/></NGList></optionInfo></history>");
            // The index points at the history file; loadFromFile4 reads the index, and
            // loadFromFile on its first entry then reads the history file it names.
            string index = TestUtil.write(dir, "index-" + media + ".xml", "<?xml version=\"1.0\" encoding=\"utf-8\"?><historylist version=\"4.0\">"
                + "<history id=\"H1\" name=\"S\" filename=\"" + file + "\" type=\"normal\"/></historylist>");
            RealiveHistoryList2 list = new RealiveHistoryList2(new OptionInfo());
            list.loadFromFile4(index);
            list.historyList[0].loadFromFile();
            return list.historyList[0];
        }

        static MoviePortal load(RealiveHistory history)
        {
            FavoriteInfo favorite = new FavoriteInfo("x.xml");
            // commentCount 1000 keeps every post of these small logs; the backShift of 100 from
            // position 0 is the +100 in the expected vpos values.
            CommentUrlInfo source = new CommentUrlInfo { commentMediaType = CommentMediaType.realiveHistory, realiveHistory = history, commentCount = 1000 };
            source.commentShiftList.Add(new CommentShiftInfo { targetPosition = 0, mode = CommentShiftMode.backShift, shift = 100 });
            RealivePortal portal = new RealivePortal(new OptionInfo(), favorite, null);
            Assert.True(portal.login(null));
            portal.loadLocalComment(source, favorite, source.commentCount);
            return portal;
        }

        /// <summary>
        /// Texts must come in this order, and commentCount must equal the number kept, so dropped
        /// posts are not counted.
        /// </summary>
        static void assertComments(MoviePortal portal, params string[] expected)
        {
            List<string> texts = new List<string>();
            foreach (nicoComment c in portal.beforeList) texts.Add(c.comment);
            Assert.Equal(expected, texts);
            Assert.Equal(expected.Length, portal.commentCount);
        }

        [Fact]
        public void RealivePortalReadsEachKindOfHistory()
        {
            string dir = TestUtil.newDir();
            // Six posts: the one before the live start, the one by id bad and the one containing
            // spam are dropped, while a date with no weekday is still read.
            MoviePortal dat = load(loadHistory(dir, "2ch", "dat", "a.dat",
                "n<>sage<>2024/01/01(月) 11:59:00.00 ID:early<>before start<>t\n"
                + "n<><>2024/01/01(月) 12:00:30.50 ID:late<>second<>\n"
                + "n<>red<>2024/01/01(月) 12:00:05.12 ID:abcd<>first<>\n"
                + "n<><>2024/01/01(月) 12:01:00.00 ID:bad<>ng by id<>\n"
                + "n<><>2024/01/01(月) 12:01:10.00 ID:ok<>this is spam<>\n"
                + "n<><>2024/01/01 12:00:40.00 ID:plain<>no weekday<>\n"));
            // Kept posts are sorted by time, not log order: first at 5.12 s, second at 30.50 s, no
            // weekday at 40 s.
            assertComments(dat, "first", "second", "no weekday");
            // 5.12 s after start gives 512, plus 100 from the backShift.
            Assert.Equal(512 + 100, dat.beforeList[0].vpos);
            // The mail field is kept, and the command red in it sets the comment color.
            Assert.Equal("red", dat.beforeList[0].mail);
            Assert.Equal(System.Drawing.Color.Red.ToArgb(), dat.beforeList[0].color.ToArgb());

            // Entries are newest first in UTC; the one 10 s before start and the one by user bad
            // are dropped.
            string atom = "<?xml version=\"1.0\" encoding=\"utf-8\"?><feed xmlns=\"http://www.w3.org/2005/Atom\">"
                + "<entry><published>" + start.AddSeconds(20).ToUniversalTime().ToString("yyyy-MM-ddTHH:mm:ssZ") + "</published><title>tweet two</title><author><name>bob (Bob B)</name></author></entry>"
                + "<entry><published>" + start.AddSeconds(10).ToUniversalTime().ToString("yyyy-MM-ddTHH:mm:ssZ") + "</published><title>tweet one</title><author><name>alice (Alice A)</name></author></entry>"
                + "<entry><published>" + start.AddSeconds(-10).ToUniversalTime().ToString("yyyy-MM-ddTHH:mm:ssZ") + "</published><title>early</title><author><name>carol (C)</name></author></entry>"
                + "<entry><published>" + start.AddSeconds(30).ToUniversalTime().ToString("yyyy-MM-ddTHH:mm:ssZ") + "</published><title>x</title><author><name>bad (Bad)</name></author></entry>"
                + "</feed>";
            MoviePortal twitterAtom = load(loadHistory(dir, "twitter", "xml", "t.xml", atom));
            assertComments(twitterAtom, "tweet one", "tweet two");
            // user_id is the part of the author name before the space.
            Assert.Equal("alice", twitterAtom.beforeList[0].user_id);
            // 10 s after start gives 1000, plus 100.
            Assert.Equal(1000 + 100, twitterAtom.beforeList[0].vpos);

            // The second status contains spam and is dropped by the regular-expression NG; user_id
            // comes from screen_name, not name.
            string json = "{\"statuses\":[{\"created_at\":\"" + start.AddSeconds(5).ToUniversalTime().ToString("ddd MMM dd HH:mm:ss +0000 yyyy", System.Globalization.CultureInfo.InvariantCulture)
                + "\",\"text\":\"json tweet\",\"user\":{\"name\":\"Dan\",\"screen_name\":\"dan\"}},"
                + "{\"created_at\":\"" + start.AddSeconds(6).ToUniversalTime().ToString("ddd MMM dd HH:mm:ss +0000 yyyy", System.Globalization.CultureInfo.InvariantCulture)
                + "\",\"text\":\"no spam please\",\"user\":{\"name\":\"Eve\",\"screen_name\":\"eve\"}}]}";
            MoviePortal twitterJson = load(loadHistory(dir, "twitter", "json", "t.json", json));
            assertComments(twitterJson, "json tweet");
            Assert.Equal("dan", twitterJson.beforeList[0].user_id);

            // unixStart is the chat date that falls exactly at start; the chats sit 3 s after, 3 s
            // before and 4 s after it.
            long unixStart = (long)(start - new DateTime(1970, 1, 1, 9, 0, 0)).TotalSeconds;
            MoviePortal live = load(loadHistory(dir, "nicojk", "xml", "live.xml", "<?xml version=\"1.0\" encoding=\"utf-8\"?><packet>"
                + "<chat thread=\"1\" no=\"1\" vpos=\"0\" date=\"" + (unixStart + 3) + "\" user_id=\"u\" mail=\"184\">live one</chat>"
                + "<chat thread=\"1\" no=\"2\" vpos=\"0\" date=\"" + (unixStart - 3) + "\" user_id=\"u\">early</chat>"
                + "<chat thread=\"1\" no=\"3\" vpos=\"0\" date=\"" + (unixStart + 4) + "\" user_id=\"bad\">ng</chat></packet>"));
            // The early chat is dropped by time and the chat by user bad by the id NG.
            assertComments(live, "live one");
            // 3 s after start gives 300, plus 100; the chat's own vpos attribute of 0 is not what
            // is kept.
            Assert.Equal(300 + 100, live.beforeList[0].vpos);
        }

        static nicoComment chat(string user, string mail, string text)
        {
            XmlDocument doc = new XmlDocument();
            // Every built chat is comment number 1 at vpos 100; only user, mail and text vary.
            doc.LoadXml("<chat no=\"1\" vpos=\"100\"/>");
            XmlElement e = doc.DocumentElement;
            e.SetAttribute("user_id", user);
            e.SetAttribute("mail", mail);
            e.InnerText = text;
            return new nicoComment(e, null, new OptionInfo());
        }

        [Fact]
        public void NgChecksUseTheOptionsThenTheFavoriteAndTheNgFile()
        {
            TestUtil.useStartupDir();
            OptionInfo option = new OptionInfo();
            option.ngList.add(new NGInfo { ngType = NGInfoType.comment, text = "global" });
            FavoriteInfo favorite = new FavoriteInfo("x.xml");
            favorite.ngList.add(new NGInfo { ngType = NGInfoType.id, text = "^troll", isRegExp = true });
            favorite.ngList.add(new NGInfo { ngType = NGInfoType.id, text = "" });

            // The global option list matches a comment containing global.
            Assert.True(PlayerNGUtils.ngCheck(favorite, option, chat("u1", "", "a global word")));
            nicoComment byId = chat("troll42", "", "hello");
            // The favorite's regular-expression id entry matches troll42, and the check also sets
            // ngFlag on the comment it hits.
            Assert.True(PlayerNGUtils.ngCheck(favorite, option, byId));
            Assert.True(byId.ngFlag);
            // 空のid設定は、idの無いコメントだけに当たる
            Assert.True(PlayerNGUtils.ngCheck(favorite, option, chat("", "", "anonymous")));
            nicoComment clean = chat("u2", "", "hello");
            // No list matches, so the result is false and the flag stays false.
            Assert.False(PlayerNGUtils.ngCheck(favorite, option, clean));
            Assert.False(clean.ngFlag);

            NGCommentList list = new NGCommentList();
            list.add(new NGInfo { ngType = NGInfoType.comment, text = "foo" });
            list.add(new NGInfo { ngType = NGInfoType.id, text = "u[0-9]", isRegExp = true });
            list.add(new NGInfo { ngType = NGInfoType.comment, text = "bar" });
            // remove takes an index: 2 removes the third entry, bar.
            list.remove(2);
            list.saveToFile();
            NGCommentList loaded = new NGCommentList();
            loaded.loadFromFile();
            // Only the two remaining entries come back after the file round trip, so bar no longer
            // matches.
            Assert.Equal(2, loaded.count);
            Assert.True(loaded.ngCheck(chat("x", "", "foo!")));
            Assert.True(loaded.ngCheck(chat("u7", "", "hi")));
            Assert.False(loaded.ngCheck(chat("x", "", "bar")));

            NGInfo command = new NGInfo { ngType = NGInfoType.command, text = "big" };
            ArticleInfo article = new ArticleInfo(new ThreadInfo(new ThreadListInfo(null, "1.dat", "t", 0))) { contents = "text", id = "abc", mail = "sage big" };
            // A command entry matches one word of the mail field: big in sage big.
            Assert.True(NGUtils.ngCheck2ch(article, command));
            // An empty comment entry does not match a post that has text, unlike the empty id
            // entry above, which matched a missing id.
            Assert.False(NGUtils.ngCheck2ch(article, new NGInfo { ngType = NGInfoType.comment, text = "" }));
            // A regular-expression id entry is matched as a pattern: ^a.c$ matches abc.
            Assert.True(NGUtils.ngCheck2ch(article, new NGInfo { ngType = NGInfoType.id, text = "^a.c$", isRegExp = true }));
            TwitterStatus status = new TwitterStatus { Text = "tweet" };
            status.UserInfo.UserName = "Name";
            status.UserInfo.ScreenName = "screen";
            // A plain id entry matches part of the screen name: scr in screen.
            Assert.True(NGUtils.ngCheckTwitter(status, new NGInfo { ngType = NGInfoType.id, text = "scr" }));
            Assert.False(NGUtils.ngCheckTwitter(status, new NGInfo { ngType = NGInfoType.comment, text = "other" }));
            NicoLiveComment live = new NicoLiveComment { comment = "live", userId = "u9", mail = "184 shita" };
            // The command entry matches one word of the mail field, shita in 184 shita.
            Assert.True(NGUtils.ngCheckNicoJk(live, new NGInfo { ngType = NGInfoType.command, text = "shita" }));
            Assert.False(NGUtils.ngCheckNicoJk(live, new NGInfo { ngType = NGInfoType.id, text = "u8" }));
            // mailの無い書き込み・コメントには正規表現のコマンド設定も当たらない
            NGInfo commandRegex = new NGInfo { ngType = NGInfoType.command, text = "b.g", isRegExp = true };
            article.mail = null;
            live.mail = null;
            Assert.False(NGUtils.ngCheck2ch(article, commandRegex));
            Assert.False(NGUtils.ngCheckNicoJk(live, commandRegex));
        }

        [Fact]
        public void PenaltyOutCutsOffRepeatedNgPostersAndCommands()
        {
            OptionInfo option = new OptionInfo();
            option.penaltyOutOption.isCountFilter = true;
            option.penaltyOutOption.countFilter = new PenaltyOut { type = PenaltyOutType.countfilter, limitCount = 2 };
            option.penaltyOutOption.isCommandFilter = true;
            option.penaltyOutOption.commandFilterList = new List<PenaltyOut> { new PenaltyOut { type = PenaltyOutType.commandfilter, limitCount = 3, command = "big" } };
            FavoriteInfo favorite = new FavoriteInfo("x.xml");
            // The logic adds its penalty-out entries to the favorite's own NG list, and ngCount
            // counts the posters and commands cut off so far.
            PenaltyOutLogic logic = new PenaltyOutLogic(favorite, option);

            nicoComment ng1 = chat("spammer", "", "x");
            ng1.ngFlag = true;
            // The first NG post from spammer returns false: it only counts toward the limit of 2,
            // though ngFlag is set.
            Assert.False(logic.checkCommentNGCheck(ng1));
            nicoComment ng2 = chat("spammer", "", "y");
            ng2.ngFlag = true;
            // The second reaches the limit: the call returns true and an id entry for spammer,
            // marked as penalty-out, is added to the favorite.
            Assert.True(logic.checkCommentNGCheck(ng2));
            Assert.Equal(1, logic.ngCount);
            Assert.Equal("spammer", favorite.ngList.itemlist[0].text);
            Assert.True(favorite.ngList.itemlist[0].isPenultyOut);
            // From then on even a clean post by spammer is cut off by that new id entry.
            Assert.True(logic.checkCommentNGCheck(chat("spammer", "", "clean text")));

            // Command filter with limit 3: big counts for loud at post 1 and at post 2, whose mail
            // is big red, while other's big post is counted apart from loud's.
            Assert.False(logic.checkCommentNGCheck(chat("loud", "big", "1")));
            Assert.False(logic.checkCommentNGCheck(chat("loud", "big red", "2")));
            Assert.False(logic.checkCommentNGCheck(chat("other", "big", "3")));
            nicoComment third = chat("loud", "big", "4");
            // loud's third post with big reaches 3: the call returns true, the comment is flagged
            // and ngCount becomes 2.
            Assert.True(logic.checkCommentNGCheck(third));
            Assert.True(third.ngFlag);
            Assert.Equal(2, logic.ngCount);
            // small is not in the command list, so quiet is not cut off.
            Assert.False(logic.checkCommentNGCheck(chat("quiet", "small", "5")));

            // idの無いコメントは正規表現のid設定に当たらない
            option.ngList.add(new NGInfo { ngType = NGInfoType.id, text = "^x", isRegExp = true });
            nicoComment noId = chat("", "", "6");
            noId.user_id = null;
            Assert.False(logic.checkCommentNGCheck(noId));
        }

        [Fact]
        public void CommentShiftMovesVposAndBackShiftUndoesIt()
        {
            // Each entry applies from its targetPosition onward; a comment uses the last entry at
            // or before its vpos, and entries do not add up, as the cases below show.
            CommentUrlInfo source = new CommentUrlInfo();
            source.commentShiftList.Add(new CommentShiftInfo { targetPosition = 0, mode = CommentShiftMode.prevShift, shift = 50 });
            source.commentShiftList.Add(new CommentShiftInfo { targetPosition = 1000, mode = CommentShiftMode.backShift, shift = 200 });
            source.commentShiftList.Add(new CommentShiftInfo { targetPosition = 3000, mode = CommentShiftMode.setTime, viewPos = 6000 });
            source.commentShiftList.Add(new CommentShiftInfo { targetPosition = 9000, mode = CommentShiftMode.noShift });
            RealivePortal portal = new RealivePortal(new OptionInfo(), new FavoriteInfo("x.xml"), null);
            portal.commentUrlInfo = source;

            // Worked cases: 500 uses prevShift, 500 − 50 = 450; 1500 uses backShift, 1500 + 200 =
            // 1700 with no −50; 3500 uses setTime, 6000 + (3500 − 3000) = 6500; 9500 uses noShift
            // and stays 9500.
            int[] vpos = { 500, 1500, 3500, 9500 };
            int[] shifted = { 450, 1700, 6500, 9500 };
            for (int i = 0; i < vpos.Length; i++)
            {
                nicoComment c = chat("u", "", "t");
                c.vpos = vpos[i];
                portal.shiftCommentVPos(c);
                Assert.Equal(shifted[i], c.vpos);
                // backShiftCommentVPos maps each shifted value back to the original vpos.
                Assert.Equal(vpos[i], portal.backShiftCommentVPos(c.vpos));
            }
            Assert.Equal(-97, portal.PostComment("", "t", 0));
        }
    }
}
