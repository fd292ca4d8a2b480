/*
 * These tests check share-code and trial-code handling, several utility conversions, parsing of
 * live comments and channel info, and SaveFileUtils rollback. CodeLogic publishes codes that the
 * same instance then reads back. ShareCodeUtils decides whether a code and a trial end time grant
 * use for a given major version. The file tests use TestUtil.newDir for scratch directories, so
 * each test writes into a separate place. The last test checks that a save which throws leaves the
 * earlier file in place with no .old or .lock files, and that an existing .lock blocks saving.
 */
using System;
using System.IO;
using System.Drawing;
using Xunit;

using evrolin.shareware;
using evrolin.shareware.data;
using DalvoDex.player.utils;
using DalvoDex.overlay.NicoLiveAPI;

namespace DalvoDex.Tests
{
    /// <summary>シェアウェアライブラリ、ユーティリティ、ニコ生API解析</summary>
    public class LibraryTests
    {
        [Fact]
        public void ShareCodeOfWrongFormOrOtherApplicationIsRefused()
        {
            // All three strings must throw: the first has too few groups and the second uses
            // lowercase letters. The third has the four-group shape but is still refused.
            Assert.ThrowsAny<Exception>(() => ShareCodeUtils.shareCodeAnalyze("ABCDE-12345"));
            Assert.ThrowsAny<Exception>(() => ShareCodeUtils.shareCodeAnalyze("abcde-12345-abcde-12345"));
            Assert.ThrowsAny<Exception>(() => ShareCodeUtils.shareCodeAnalyze("ABCDE-12345-ABCDE-12345"));

            // 別アプリケーション(appId 2)のコードは、形式が正しくてもこの製品では拒否される
            CodeLogic logic = new CodeLogic();
            CodeInfo codeInfo = new CodeInfo();
            codeInfo.appInfo = new AppInfo { appId = 2, majorVersion = 6, minorVersion = 0 };
            codeInfo.userCode = 123;
            // The code round-trips through codeAnalyze with appId 2, yet shareCodeAnalyze refuses
            // it, so the app check sits in ShareCodeUtils and not in the code format.
            string otherAppCode = logic.codePublish(codeInfo);
            Assert.Equal(2, logic.codeAnalyze(otherAppCode).appId);
            Assert.ThrowsAny<Exception>(() => ShareCodeUtils.shareCodeAnalyze(otherAppCode));
        }

        [Fact]
        public void TrialCodeIsReadBackAndDecidesTheTrial()
        {
            CodeLogic logic = new CodeLogic();
            DateTime trialDate = new DateTime(2030, 5, 6, 7, 8, 9);
            // The same param has to be passed to trialCodePublish and to getTrialDate, and a code
            // with one extra character makes getTrialDate throw.
            int param = logic.createTrialParam();
            string code = logic.trialCodePublish(trialDate, param);
            Assert.Equal(trialDate, logic.getTrialDate(code, param));
            Assert.ThrowsAny<Exception>(() => logic.getTrialDate(code + "1", param));

            DateTime now = DateTime.Now;
            // isTrial is true when the first time is later than the second. For example, now−3
            // days against now−5 days is true, while now−3 days against now is false.
            Assert.True(ShareCodeUtils.isTrial(now.AddDays(1), now));
            Assert.True(ShareCodeUtils.isTrial(now.AddDays(-3), now.AddDays(-5)));
            Assert.False(ShareCodeUtils.isTrial(now.AddDays(-3), now));

            // コードなし: 体験期間の間だけ; 別アプリのコード: 体験期間中でも不可; 古い版のコード: 体験期間次第
            Assert.True(ShareCodeUtils.isShareLevel(null, 6, now.AddDays(1), now));
            Assert.False(ShareCodeUtils.isShareLevel(null, 6, now.AddDays(-1), now));
            Assert.False(ShareCodeUtils.isShareLevel(new AnalyzeInfo { appId = 2, majorVersion = 6 }, 6, now.AddDays(1), now));
            Assert.True(ShareCodeUtils.isShareLevel(new AnalyzeInfo { appId = 1, majorVersion = 5 }, 6, now.AddDays(1), now));
            Assert.False(ShareCodeUtils.isShareLevel(new AnalyzeInfo { appId = 1, majorVersion = 5 }, 6, now.AddDays(-1), now));
        }

        [Fact]
        public void UtilitiesConvertIdsDatesHtmlColoursAndNames()
        {
            // Each call gives a new id, with prefix TCF for favorites and TCG for groups.
            string id1 = IdUtils.makeFavoriteId();
            string id2 = IdUtils.makeFavoriteId();
            Assert.StartsWith("TCF", id1);
            Assert.NotEqual(id1, id2);
            Assert.StartsWith("TCG", IdUtils.makeGroupId());

            DateTime date = new DateTime(2024, 1, 2, 3, 4, 5, DateTimeKind.Local);
            // The two getUnixTime overloads invert each other, and the UTC epoch maps to 0.
            Assert.Equal(date, DateTimeUtils.getUnixTime(DateTimeUtils.getUnixTime(date)));
            Assert.Equal(0, DateTimeUtils.getUnixTime(new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc)));

            string raw = "a&b <c> \"d\"";
            Assert.Equal("a&amp;b &lt;c&gt; &quot;d&quot;", UrlUtils.htmlSanitise(raw));
            Assert.Equal(raw, UrlUtils.htmlUnsanitise(UrlUtils.htmlSanitise(raw)));
            // Unsanitising decodes one level only, so "&amp;lt;" becomes "&lt;" and not "<".
            Assert.Equal("&lt;", UrlUtils.htmlUnsanitise("&amp;lt;"));

            // Names outside the accepted set, such as gold, fall back to White. Black maps to
            // (7,7,7). Three-digit hex doubles each digit, so #f03 becomes ff0033. colorFromStr
            // throws on the name "red".
            Assert.True(DalvoDexUtils.checkColor("red"));
            Assert.False(DalvoDexUtils.checkColor("gold"));
            Assert.Equal(Color.Red.ToArgb(), DalvoDexUtils.getCommentColor("red").ToArgb());
            Assert.Equal(Color.FromArgb(7, 7, 7).ToArgb(), DalvoDexUtils.getCommentColor("black").ToArgb());
            Assert.Equal(Color.FromArgb(0x12, 0x34, 0x56).ToArgb(), DalvoDexUtils.getCommentColor("#123456").ToArgb());
            Assert.Equal(Color.FromArgb(0xff, 0x00, 0x33).ToArgb(), DalvoDexUtils.getCommentColor("#f03").ToArgb());
            Assert.Equal(Color.White.ToArgb(), DalvoDexUtils.getCommentColor("gold").ToArgb());
            Assert.ThrowsAny<Exception>(() => DalvoDexUtils.colorFromStr("red"));

            // The 14 digits read as yyyyMMddHHmmss, and a 4-digit string throws.
            Assert.Equal(new DateTime(2024, 1, 1, 12, 30, 0), DalvoDexUtils.getDateTime("20240101123000"));
            Assert.ThrowsAny<Exception>(() => DalvoDexUtils.getDateTime("2024"));
            // The watch URL is accepted, while the other host and a blank string are refused.
            Assert.True(DalvoDexUtils.validateFileName("http://www.nicovideo.jp/watch/sm9"));
            Assert.False(DalvoDexUtils.validateFileName("http://example.com/sm9"));
            Assert.False(DalvoDexUtils.validateFileName(" "));
        }

        [Fact]
        public void NicoLiveCommentsAndChannelInfoAreParsed()
        {
            // date="0" becomes 1970-01-01 09:00, a +9 hour offset from the epoch. Entities in both
            // mail and the body are decoded, and a string that is not a chat element leaves
            // comment null.
            NicoLiveComment comment = new NicoLiveComment("<chat thread=\"1\" no=\"12\" vpos=\"300\" date=\"0\" mail=\"184 &amp;red\" user_id=\"u1\" premium=\"1\">a &lt;b&gt;</chat>");
            Assert.Equal(12, comment.no);
            Assert.Equal(300, comment.vpos);
            Assert.Equal(new DateTime(1970, 1, 1, 9, 0, 0), comment.date);
            Assert.Equal("184 &red", comment.mail);
            Assert.Equal("u1", comment.userId);
            Assert.True(comment.premium);
            Assert.Equal("a <b>", comment.comment);
            Assert.Null(new NicoLiveComment("not a chat").comment);

            NicoChannelInfo info = new NicoChannelInfo();
            // The input is parsed as key=value pairs. The trailing "bad" with no '=' does not stop
            // parsing, the percent-encoded UTF-8 name is decoded, and a non-numeric ms_port
            // throws.
            info.analyze("done=true&thread_id=100&ms=msg.example&ms_port=2805&channel_no=3&channel_name=%E3%83%86%E3%82%B9%E3%83%88&bad");
            Assert.True(info.done);
            Assert.Equal("100", info.threadId);
            Assert.Equal(2805, info.messagePort);
            Assert.Equal(3, info.channelNo);
            Assert.Equal("テスト", info.channelName);
            Assert.ThrowsAny<Exception>(() => new NicoChannelInfo().analyze("ms_port=abc"));

            string dir = TestUtil.newDir();
            string file = TestUtil.write(dir, "live.xml", "<?xml version=\"1.0\" encoding=\"utf-8\"?><packet>"
                + "<chat thread=\"1\" no=\"1\" vpos=\"0\" date=\"1704078000\" user_id=\"u\" mail=\"184\">one</chat>"
                + "<chat thread=\"1\" no=\"2\" vpos=\"100\" date=\"1704078001\" user_id=\"v\">two</chat></packet>");
            // Chat elements come back in document order, and each date is converted by
            // getUnixDateTime.
            var list = new NicoLiveXml().load(file);
            Assert.Equal(2, list.Count);
            Assert.Equal("two", list[1].comment);
            Assert.Equal(NicoLiveUtils.getUnixDateTime(1704078001), list[1].date);
        }

        [Fact]
        public void SaveFileRollsBackToTheOldFileWhenTheSaveThrows()
        {
            string dir = TestUtil.newDir();
            string file = Path.Combine(dir, "a.xml");
            // The first save has no earlier file, so the delegate's output simply becomes the
            // file's content.
            SaveFileUtils.saveToFile("t", file, delegate(string name) { File.WriteAllText(name, "first"); });
            Assert.Equal("first", File.ReadAllText(file));

            Assert.ThrowsAny<Exception>(() => SaveFileUtils.saveToFile("t", file, delegate(string name)
            {
                File.WriteAllText(name, "broken");
                throw new IOException("disk full");
            }));
            // After the delegate throws, "first" is still the content and no .old or .lock file is
            // left behind.
            Assert.Equal("first", File.ReadAllText(file));
            Assert.False(File.Exists(file + ".old"));
            Assert.False(File.Exists(file + ".lock"));

            // A .lock file that already exists makes even a save with an empty delegate throw.
            File.WriteAllText(file + ".lock", "");
            Assert.ThrowsAny<Exception>(() => SaveFileUtils.saveToFile("t", file, delegate(string name) { }));
        }
    }
}
