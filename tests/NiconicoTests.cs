/*
 * Runs the niconico comment client against the server that StandIn.start brings up: sign-in,
 * loading the newest comments with counts and tags, reading saved replies in local mode, and
 * posting then fetching new comments. Every test gets its settings from options, which also reruns
 * niconico.staticInit and gives each call a fresh comment folder with automatic saving on, so
 * saved files can be counted per test. Each client calls login before loading or posting, and the
 * sign-in cookie lands in the static CookieControl.nicoCookie.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.RegularExpressions;
using Xunit;

using DalvoDex.player.core;
using DalvoDex.player.data;

namespace DalvoDex.Tests
{
    /// <summary>ニコニコのコメント取得・投稿を代役サーバ相手に</summary>
    public class NiconicoTests
    {
        static OptionInfo options(string password = "secret")
        {
            StandIn.start();
            niconico.staticInit(new RegExpIniInfo());
            OptionInfo option = new OptionInfo();
            option.nicoOption.isUsed = true;
            option.nicoOption.accountName = "user@example.com";
            option.nicoOption.password = password;
            // A new folder on each call, so one test's saved comment files never mix with
            // another's.
            option.commentPath = TestUtil.newDir();
            option.commentAutoSave = true;
            return option;
        }

        static List<int> numbers(List<nicoComment> comments)
        {
            List<int> result = new List<int>();
            foreach (nicoComment c in comments) result.Add(c.no);
            return result;
        }

        [Fact]
        public void SignInPassesOnlyTheConfiguredAccount()
        {
            // The wrong password fails and leaves no cookie; this is checked before the successful
            // sign-in in the same test sets CookieControl.nicoCookie.
            Assert.False(new niconico(options("wrong"), null, null).login(null));
            Assert.Null(CookieControl.nicoCookie);
            niconico nico = new niconico(options(), null, null);
            Assert.True(nico.login(null));
            Assert.True(nico.isLogin);
            Assert.NotNull(CookieControl.nicoCookie);
        }

        [Fact]
        public void LoadCommentGetsTheNewestCommentsCountsAndTagsAndSavesThem()
        {
            OptionInfo option = options();
            niconico nico = new niconico(option, null, null);
            nico.login(null);
            CommentUrlInfo source = new CommentUrlInfo { commentUrl = "http://www.nicovideo.jp/watch/sm9", commentCount = 3 };
            // commentCount 3 asks for the newest three comments: numbers 3 to 5 are kept, while
            // commentCount reports all five on the thread.
            nico.loadLocalComment(source, null, source.commentCount);

            Assert.Equal(new List<int> { 3, 4, 5 }, numbers(nico.comList));
            Assert.Equal(5, nico.commentCount);
            Assert.True(nico.playCount > 0);
            Assert.Equal(12, nico.myListCount);
            Assert.Equal(new List<string> { "アニメ", "サンプル" }, nico.tagList);
            Assert.Equal(319, nico.commentInternal);
            Assert.Equal("big", nico.beforeList[0].size);
            // With commentAutoSave on, the load writes exactly one file, whose name must match
            // REGEX_PTN_commentFile.
            string[] saved = Directory.GetFiles(option.commentPath);
            Assert.Single(saved);
            Assert.Matches("^" + niconico.REGEX_PTN_commentFile + "$", Path.GetFileName(saved[0]).Replace("\\", ""));
        }

        [Fact]
        public void LocalModeReadsTheSavedRepliesOfThatVideoAndPostsWithTheServersCount()
        {
            OptionInfo option = options();
            niconico first = new niconico(option, null, null);
            first.login(null);
            // An online load of sm123, which also saves its reply to the comment folder.
            first.loadComment(new CommentUrlInfo { commentUrl = "http://www.nicovideo.jp/watch/sm123" }, 100);
            string reply = "<?xml version=\"1.0\" encoding=\"UTF-8\"?><packet><thread last_res=\"{0}\"/><view_counter video=\"7\" mylist=\"2\"/>{1}</packet>";
            // The update file for sm123 adds comment 150 and raises last_res to 150; the sm1234
            // file shares the sm123 prefix but belongs to another video.
            TestUtil.write(option.commentPath, "sm123_update_20240102000000.xml", string.Format(reply, 150,
                "<chat no=\"102\" vpos=\"900\" user_id=\"b\">two</chat><chat no=\"150\" vpos=\"950\" user_id=\"c\">cached</chat>"));
            TestUtil.write(option.commentPath, "sm1234_20240101000000.xml", string.Format(reply, 7,
                "<chat no=\"7\" vpos=\"100\" user_id=\"d\">other video</chat>"));

            option.commentMode = LoadCommentMode.local;
            niconico nico = new niconico(option, null, null);
            nico.login(null);
            CommentUrlInfo source = new CommentUrlInfo { commentUrl = "http://www.nicovideo.jp/watch/sm123", commentCount = 100 };
            // Local mode reads only the saved files of sm123: one comment more than the online
            // load, including 150, and nothing from the sm1234 file.
            nico.loadLocalComment(source, null, source.commentCount);
            List<int> loaded = numbers(nico.comList);
            Assert.Equal(numbers(first.comList).Count + 1, loaded.Count);
            Assert.Contains(101, loaded);
            Assert.Contains(150, loaded);
            Assert.DoesNotContain(7, loaded);
            Assert.Equal(new List<string> { "短編" }, nico.tagList);
            Assert.Equal(125, nico.commentInternal);

            // 投稿キーのブロックはキャッシュの件数ではなく、last_resから(101番以降なのでブロック1)
            Assert.Equal(0, nico.PostComment("184", "after local load", 100));

            // A second configuration in local mode whose comment folder is still empty.
            OptionInfo empty = options();
            empty.commentMode = LoadCommentMode.local;
            niconico fromSite = new niconico(empty, null, null);
            fromSite.login(null);
            // With nothing saved for sm1234, the load still returns comment 1, which can only have
            // come from the server.
            fromSite.loadLocalComment(new CommentUrlInfo { commentUrl = "http://www.nicovideo.jp/watch/sm1234" }, null, 10);
            Assert.Equal(new List<int> { 1 }, numbers(fromSite.comList));
        }

        [Fact]
        public void ChannelVideoPostAndNewComments()
        {
            OptionInfo option = options();
            niconico nico = new niconico(option, null, null);
            nico.login(null);
            CommentUrlInfo source = new CommentUrlInfo { commentUrl = "http://www.nicovideo.jp/watch/1340000001", commentCount = 100 };
            // A backShift of 100 starting at position 0, so it covers every comment of this video.
            source.commentShiftList.Add(new CommentShiftInfo { targetPosition = 0, mode = CommentShiftMode.backShift, shift = 100 });
            nico.loadComment(source, source.commentCount);
            Assert.True(nico.comList.Count >= 2);
            Assert.Equal(600, nico.comList[0].vpos);

            // Nothing has been posted yet, so the new-comment fetch finds no updates.
            nico.getNewComment(100);
            Assert.Empty(nico.updateList);

            // Posting at vpos 1500 returns 0; the comment then comes back from getNewComment with
            // its text intact, markup characters included, at vpos 1400, which is 1500 minus the
            // backShift of 100.
            Assert.Equal(0, nico.PostComment("184", "posted <text>", 1500));
            nico.getNewComment(100);
            nicoComment posted = Assert.Single(nico.updateList);
            Assert.Equal("posted <text>", posted.comment);
            Assert.Equal(1400, posted.vpos);
            // Two files match the update pattern after the two getNewComment calls.
            Assert.Equal(2, Directory.GetFiles(option.commentPath, "1340000001_update_*.xml").Length);

            // コメントのないスレッド(last_resなし)の新着
            niconico empty = new niconico(option, null, null);
            empty.login(null);
            // sm10 has no comments and its reply carries no last_res; both the load and the
            // new-comment fetch end empty without throwing.
            empty.loadComment(new CommentUrlInfo { commentUrl = "http://www.nicovideo.jp/watch/sm10" }, 100);
            Assert.Empty(empty.comList);
            empty.getNewComment(100);
            Assert.Empty(empty.updateList);
        }
    }
}
