/*
 * Runs one pass through the lib2ch library against the board type given on the command line. It
 * registers a console logger and prints the category and board tree. It then lists the first
 * board's threads, counting plain and regular-expression searches, reads the first thread, posts
 * one message and rereads that thread. The exit code reports whether the post returned
 * HttpUtils.WRITE_OK.
 */
using System;
using System.Collections.Generic;

using Quarivex.lib.lib2ch;
using Quarivex.lib.log;

namespace Lib2chExample
{
    /// <summary>
    /// ログをコンソールに書く Logger(ライブラリの呼び出し側が渡すサブクラス)
    /// </summary>
    public class ConsoleLogger : Logger
    {
        public override void logWrite(LoggerInfo loggerInfo)
        {
            Console.WriteLine("[" + loggerInfo.level + "] " + loggerInfo.content);
        }

        /// <summary>
        /// Nothing is held open, because logWrite writes straight to the console.
        /// </summary>
        public override void close()
        {
        }
    }

    /// <summary>
    /// lib2ch の使い方: 板一覧、スレッド一覧(そのまま・検索・正規表現)、スレッドの読み込み、書き込み、差分の読み込み。
    /// 使い方: Lib2chExample.exe [net|sc|open]  (http_proxy で代役サーバに向ける)
    /// </summary>
    public static class Program
    {
        public static int Main(string[] args)
        {
            // The argument must match a Board2chType member name exactly, including case, or
            // Enum.Parse throws ArgumentException. With no argument the run uses Board2chType.sc.
            Board2chType boardType = args.Length > 0 ? (Board2chType)Enum.Parse(typeof(Board2chType), args[0]) : Board2chType.sc;
            // The logger is registered under "lib2ch" and fetched back by the same key. It is
            // started before any library call and is handed to the ThreadInfo below, so the
            // thread's work is printed through ConsoleLogger.
            LogFactory.addLog("lib2ch", new ConsoleLogger());
            Logger logger = LogFactory.getLog("lib2ch");
            logger.start();

            List<Board2chInfo> categories = new Lib2ch(boardType).getBoardInfoList();
            foreach (Board2chInfo category in categories)
            {
                Console.WriteLine(category.categoryName);
                foreach (Board2chInfo board in category.boardList) Console.WriteLine("  " + board);
            }
            // Indexing [0] requires at least one category that contains at least one board; with
            // an empty list the List indexer throws ArgumentOutOfRangeException.
            Board2chInfo target = categories[0].boardList[0];

            List<ThreadListInfo> threads = target.getThreadList();
            foreach (ThreadListInfo info in threads) Console.WriteLine("thread: " + info.threadTitle + " (" + info.count + ")");
            // The boolean picks the matching mode, the same as the "search" and "regex" labels
            // printed. false passes "実況" as plain text, and true treats "^雑談" as a pattern
            // anchored to the start of the title.
            Console.WriteLine("search 実況: " + target.getThreadList("実況", false).Count);
            Console.WriteLine("regex ^雑談: " + target.getThreadList("^雑談", true).Count);

            // This needs the unfiltered thread list to be non-empty, for the same reason as the
            // board index above.
            ThreadInfo thread = new ThreadInfo(threads[0]);
            thread.logger = logger;
            foreach (ArticleInfo article in thread.getArticleInfoList()) Console.WriteLine(article.no + ": " + article.contents + " [" + article.id + "]");

            Cookie2chList.getInstance(boardType).LoadFile();
            // The message carries the current HH:mm:ss, so each run posts different text. The last
            // argument is the current time converted by HttpUtils.getUnixTime for the same
            // boardType.
            int status = thread.write("", "sage", "lib2ch example " + DateTime.Now.ToString("HH:mm:ss"), new HttpUtils(boardType).getUnixTime(DateTime.Now));
            Console.WriteLine("write: " + status + (thread.ErrorMessage != null ? " " + thread.ErrorMessage : ""));
            foreach (ArticleInfo article in thread.getArticleInfoList()) Console.WriteLine("new " + article.no + ": " + article.contents);

            logger.end();
            // Only a status equal to HttpUtils.WRITE_OK gives exit code 0; any other status gives
            // 1, and ErrorMessage was printed just above.
            return status == HttpUtils.WRITE_OK ? 0 : 1;
        }
    }
}
