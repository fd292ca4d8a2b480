/*
 * Log output levels, with underlying values info 0, debug 1, warn 2, error 3.
 */
namespace Quarivex.lib.log
{
    /// <summary>
    /// ログ出力レベル
    /// </summary>
    public enum LogLevel
    {
        info,
        debug,
        warn,
        error,
    }
}
