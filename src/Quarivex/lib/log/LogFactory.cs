/*
 * Process-wide registry that maps string keys to Logger instances through static methods.
 * Registering a key again replaces its logger, and an unknown key yields null.
 */
using System.Collections;

namespace Quarivex.lib.log
{
    // ログクラスファクトリ
    public class LogFactory
    {
        // コンストラクター
        public LogFactory()
        {
        }

        // swich文を作るのがいやだからハッシュテーブルにしたけど調査してないのでSwitchで書いてあるほうが速いかも
        private static Hashtable logHash = new Hashtable();

        // キーの登録
        public static void addLog(string key, Logger logger)
        {
            // A null key throws ArgumentNullException from the Hashtable.
            if (logHash.ContainsKey(key))
            {
                logHash[key] = logger;
            }
            else
            {
                logHash.Add(key, logger);
            }
        }

        // ログキーからログクラスを取得
        public static Logger getLog(string key)
        {
            if (logHash.ContainsKey(key))
            {
                return logHash[key] as Logger;
            }
            return null;
        }
    }
}
