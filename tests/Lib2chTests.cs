/*
 * These tests run Lib2ch's board menu, thread-list and thread read/write calls, plus the logger,
 * against whatever StandIn.start() brings up. board() is the shared entry, and it fails the test
 * unless the menu holds exactly one category with one board. ListLogger keeps every logged content
 * string in written, but raises IOException for the content "throw". Because of that, one test can
 * check that a logger keeps going after a failed write. Before asserting on written, the tests
 * poll it up to 100 times at 50 ms, about 5 s in all.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using Xunit;

using Quarivex.lib.lib2ch;
using Quarivex.lib.log;

namespace DalvoDex.Tests
{
    /// <summary>lib2ch とロガーを 2ch の代役サーバ相手に</summary>
    public class Lib2chTests
    {
        /// <summary>
        /// The IOException is thrown before Add, so a "throw" entry never reaches written.
        /// </summary>
        class ListLogger : Logger
        {
            public List<string> written = new List<string>();
            public override void logWrite(LoggerInfo info)
            {
                if (info.content == "throw") throw new IOException("disk full");
                written.Add(info.content);
            }
            public override void close() { }
        }

        /// <summary>
        /// Assert.Single is used at both levels, so a menu with zero or several categories or
        /// boards fails here instead of returning an arbitrary board.
        /// </summary>
        static Board2chInfo board()
        {
            StandIn.start();
            List<Board2chInfo> categories = new Lib2ch(Board2chType.sc).getBoardInfoList();
            Board2chInfo category = Assert.Single(categories);
            Assert.Equal("実況ch", category.categoryName);
            return Assert.Single(category.boardList);
        }

        [Fact]
        public void BoardMenuAndThreadLists()
        {
            Board2chInfo target = board();
            Assert.Equal("http://hayabusa.2ch.sc/livejupiter/", target.boardUrl);
            Assert.Equal(Board2chType.sc, target.boardType);

            // The count is kept so that the repeated call at the end can be compared against it.
            List<ThreadListInfo> threads = target.getThreadList();
            Assert.Equal(2, threads.Count);
            // The flag is false for the plain word "雑談" and true for the pattern with
            // regular-expression syntax, and each filter still has to find a match.
            Assert.Equal("1704081600.dat", target.getThreadList("雑談", false)[0].datFile);
            Assert.Single(target.getThreadList("^サンプル.*Part[0-9]", true));
            // 2回目はETagで304になるが、前回の一覧が返る
            Assert.Equal(threads.Count, target.getThreadList().Count);
        }

        [Fact]
        public void ThreadIsReadThenOnlyNewPostsAfterWriting()
        {
            Board2chInfo target = board();
            ThreadListInfo listInfo = target.getThreadList("サンプル", false)[0];
            ThreadInfo thread = new ThreadInfo(listInfo);
            ListLogger logger = new ListLogger();
            logger.start();
            thread.logger = logger;
            // The first read returns the whole thread. After the write, the same ThreadInfo
            // returns only the new post, so with two earlier posts posted.no must be 3.
            List<ArticleInfo> first = thread.getArticleInfoList();
            Assert.True(first.Count >= 2);
            Assert.Equal("実況開始", first[0].contents);
            Assert.Equal("efgh5678", first[1].id);
            Assert.Equal("123456-2BP(1000)", first[1].beId);

            // The cookie list is pointed at a fresh directory before the first write, so the
            // cookies saved by write land in a file this test can reload.
            string cookieFile = Path.Combine(TestUtil.newDir(), "cookie2chsc.xml");
            Cookie2chList.getInstance(Board2chType.sc).fileName = cookieFile;
            Assert.Equal(HttpUtils.WRITE_OK, thread.write("", "sage", "テスト書き込み", 0));
            List<ArticleInfo> next = thread.getArticleInfoList();
            ArticleInfo posted = Assert.Single(next);
            Assert.Equal("テスト書き込み", posted.contents);
            Assert.Equal(first.Count + 1, posted.no);

            // An empty body gives WRITE_ERROR, and the message text is exposed through
            // ErrorMessage.
            Assert.Equal(HttpUtils.WRITE_ERROR, thread.write("", "", "", 0));
            Assert.Contains("本文がありません", thread.ErrorMessage);

            // 保存したクッキーを読み直す
            string pon = Cookie2chList.getInstance(Board2chType.sc)["hayabusa.2ch.sc"].Pon;
            // Pon is read before createCookieList and compared after LoadFile reads cookieFile, so
            // the equality checks the saved file.
            Cookie2chList.createCookieList();
            Cookie2chList loaded = Cookie2chList.getInstance(Board2chType.sc);
            loaded.fileName = cookieFile;
            loaded.LoadFile();
            Assert.Equal(pon, loaded["hayabusa.2ch.sc"].Pon);
            Assert.NotNull(loaded.defaultCookie);

            // URLから開いたスレッドもリファラ付きで書き込める
            ThreadInfo fromUrl = new ThreadInfo(new ThreadListInfo(null, null, null, 0));
            fromUrl.threadUrl = "http://hayabusa.2ch.sc/test/read.cgi/livejupiter/1704081600/l50";
            Assert.Equal("雑談しよう", fromUrl.getArticleInfoList()[0].contents);
            Assert.Equal(HttpUtils.WRITE_OK, fromUrl.write("", "sage", "URLから", 0));
            // The wait ends once two entries have been logged, or after 100 tries.
            for (int i = 0; i < 100 && logger.written.Count < 2; i++) Thread.Sleep(50);
            Assert.Contains("実況開始", logger.written[0]);
            logger.end();
        }

        [Fact]
        public void LoggerGoesOnAfterAWriteThatThrows()
        {
            ListLogger logger = new ListLogger();
            // Registration is by name, and a name that was never added yields null.
            LogFactory.addLog("test", logger);
            Assert.Same(logger, LogFactory.getLog("test"));
            Assert.Null(LogFactory.getLog("none"));
            logger.start();
            // The first entry throws inside logWrite, and only "after" is expected in written.
            logger.info("throw");
            logger.warn("after");
            for (int i = 0; i < 100 && logger.written.Count < 1; i++) Thread.Sleep(50);
            Assert.Equal(new[] { "after" }, logger.written);
            logger.end();
            Assert.False(logger.IsStart);
        }
    }
}
