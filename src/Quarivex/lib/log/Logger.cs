/*
 * Asynchronous logging base. info, debug, warn and error only queue a LoggerInfo in a synchronized
 * collection, and a worker thread started by start() hands each queued item, oldest first, to the
 * subclass's logWrite. end() sets the stop flag and waits while the worker writes whatever is
 * still queued, calls close() and clears IsStart. Before start() and after end(), the logging
 * methods drop their messages.
 */
using System;
using System.Collections.Generic;
using System.Threading;

using System.Windows.Forms;

namespace Quarivex.lib.log
{
  // ログライブラリ

  /// <summary>
  /// ログユーティリティ
  /// </summary>
  public abstract class Logger
  {
    // スレッド間でログ出力を渡す仕組み
    protected System.Collections.Generic.SynchronizedCollection<LoggerInfo> logList;

    // 終了フラグ
    protected Boolean bTerminated;

    // logger スレッド
    private Thread loggerThread;

    // 動作中フラグ
    public Boolean IsStart { get; private set; }

    /// <summary>
    /// 情報ログ
    /// </summary>
    /// <param name="text"></param>
    public void info(String text)
    {
        if (!bTerminated)
        {
            LoggerInfo logInfo = new LoggerInfo(LogLevel.info, text);
            logList.Add(logInfo);
        }
    }

    /// <summary>
    /// デバッグログ
    /// </summary>
    /// <param name="text"></param>
    public void debug(String text)
    {
        if (!bTerminated)
        {
            LoggerInfo logInfo = new LoggerInfo(LogLevel.debug, text);
            logList.Add(logInfo);
        }
    }

    /// <summary>
    /// 警告ログ
    /// </summary>
    /// <param name="text"></param>
    public void warn(String text)
    {
        if (!bTerminated)
        {

            LoggerInfo logInfo = new LoggerInfo(LogLevel.warn, text);
            logList.Add(logInfo);
        }
    }

    /// <summary>
    /// エラーログ
    /// </summary>
    /// <param name="e"></param>
    public void error(Exception e)
    {
        if (!bTerminated)
        {
            // Only the stack trace is recorded, not the exception's type or message; an exception
            // that was never thrown has a null trace.
            LoggerInfo logInfo = new LoggerInfo(LogLevel.error, e.StackTrace);
            logList.Add(logInfo);
        }
    }

    /// <summary>
    /// サブクラスに実装する
    /// 各出力処理の実際の出力用関数
    /// </summary>
    /// <param name="loggerInfo"></param>
    abstract public void logWrite(LoggerInfo loggerInfo);

    /// <summary>
    /// サブクラスに実装する
    /// ログ出力の切断用関数
    /// </summary>
    abstract public void close();

    /// <summary>
    /// コンストラクタ
    /// </summary>
    public Logger()
    {
        // ログ出力用コレクションを初期化
        logList = new System.Collections.Generic.SynchronizedCollection<LoggerInfo>();

        // The logger starts out terminated, so messages logged before start() are discarded.
        bTerminated = true;

        IsStart = false;
    }

    /// <summary>
    /// ログ管理スレッドを開始
    /// </summary>
    public void start()
    {
        bTerminated = false;
        loggerThread = new Thread(new ThreadStart(run));

        loggerThread.Start();
        IsStart = true;
    }

    /// <summary>
    /// 定期処理
    /// </summary>
    public void run()
    {
        while (!bTerminated)
        {
            // The head item is removed only after logWrite returns or throws, so a failing write
            // is dropped rather than retried, and items added meanwhile wait at the tail.
            while (logList.Count > 0)
            {
                // リストの先頭にあるアイテムを出力
                try
                {
                    logWrite(logList[0]);
                }
                catch (Exception)
                {
                }
                logList.RemoveAt(0);
                // Stops partway through the queue once end() is called; the rest is written by the
                // shutdown loop below.
                if (bTerminated)
                    break;
            }

            // 100ms 待機
            Thread.Sleep(100);
            // The queue is polled about every 100 ms, so a message may wait up to that long before
            // it is written.
            Application.DoEvents();
        }

        // シャットダウン時の残りログを出力
        while (logList.Count > 0)
        {
            try
            {
                logWrite(logList[0]);
            }
            catch (Exception)
            {
            }

            try
            {
                logList.RemoveAt(0);
            }
            catch
            {
            }
        }

        // ロガー切断処理
        try
        {
            close();
        }
        catch
        {
        }

        // IsStart is cleared only after close(), which is what end() waits for.
        IsStart = false;
    }

    /// <summary>
    /// ログ管理スレッドを停止
    /// </summary>
    public void end()
    {
        if (loggerThread == null)
        {
            IsStart = false;
            return;
        }

        if (!IsStart)
            return;

        bTerminated = true;

        // Waits until the worker has finished draining and closing, or its thread has ended.
        // DoEvents keeps the calling thread's message loop running meanwhile, which matters when
        // end() is called from a UI thread.
        while (loggerThread.IsAlive && IsStart)
        {
            // loggerThread が停止完了するまで待機
            Thread.Sleep(100);
            Application.DoEvents();
        }
    }
  }

  /// <summary>
  /// ログ出力情報
  /// </summary>
  public class LoggerInfo
  {
    // 日時
    public DateTime logDate { get; private set; }
    // 出力内容
    public string content { get; set; }
    /// <summary>
    /// 出力レベル
    /// </summary>
    public LogLevel level { get; private set; }

    /// <summary>
    /// コンストラクタ
    /// </summary>
    /// <param name="level"></param>
    /// <param name="content"></param>
    public LoggerInfo(LogLevel level, String content)
    {
      this.content = content;
      this.level = level;
      // Records the time of the logging call, not the time of the later write by the worker.
      this.logDate = DateTime.Now;
    }
  }
}
