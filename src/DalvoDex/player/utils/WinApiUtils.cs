/*
 * Win32 declarations kept together: INI file reads and writes through the kernel32 profile
 * functions, urlmon session options for getting or setting the user agent, and window enumeration
 * with WM_COPYDATA messaging to hand a data block to another process's window. The class holds
 * only constants, extern methods and nested types. EnumWindows, GetWindowThreadProcessId and
 * IsWindowVisible can find a visible window of a given process, and SendMessage then takes that
 * handle with a filled COPYDATASTRUCT.
 */
using System;
using System.Text;
using System.Runtime.InteropServices;


namespace DalvoDex.player.utils
{
    public class WinApiUtils
    {

        /// <summary>
        /// UserAgentを変更する際に指定するオプション
        /// </summary>
        public const int URLMON_OPTION_USERAGENT = 0x10000001;

        /// <summary>
        /// Message number for WM_COPYDATA; pass it as Msg to SendMessage together with a
        /// COPYDATASTRUCT.
        /// </summary>
        public const int WM_COPYDATA = 0x004A;

        /// <summary>
        /// No CharSet or EntryPoint is given, so marshalling defaults to ANSI and binds the A
        /// variant; nSize should not exceed the StringBuilder's capacity, and the return value is
        /// the count of characters copied.
        /// </summary>
        [DllImport("KERNEL32.DLL")]
        public static extern UInt32 GetPrivateProfileString(string lpAppName, string lpKeyName, string lpDefault, StringBuilder lpReturnedString, UInt32 nSize, string lpFileName);

        /// <summary>
        /// Same call bound to the ANSI entry point but filling a raw byte array, so the caller
        /// decodes the bytes with an encoding of its choice.
        /// </summary>
        [DllImport("KERNEL32.DLL", EntryPoint = "GetPrivateProfileStringA", CharSet = CharSet.Ansi)]
        public static extern UInt32 GetPrivateProfileStringByByteArray(string lpAppName, string lpKeyName, string lpDefault, byte[] lpReturnedString, UInt32 nSize, string lpFileName);

        /// <summary>
        /// Returns nDefault when the key is absent, otherwise the key's value read as an integer.
        /// </summary>
        [DllImport("KERNEL32.DLL")]
        public static extern Int32 GetPrivateProfileInt(string lpAppName, string lpKeyName, Int32 nDefault, string lpFileName);

        /// <summary>
        /// Returns nonzero on success; a null lpString removes the key and a null lpKeyName removes
        /// the whole section.
        /// </summary>
        [DllImport("KERNEL32.DLL")]
        public static extern UInt32 WritePrivateProfileString(string lpAppName, string lpKeyName, string lpString, string lpFileName);

        /// <summary>
        /// With URLMON_OPTION_USERAGENT, str becomes the user agent for urlmon requests in this
        /// process and nLength is its length.
        /// </summary>
        [DllImport("urlmon.dll", CharSet = CharSet.Ansi)]
        public static extern int UrlMkSetSessionOption(int dwOption, string str, int nLength, int dwReserved);

        [DllImport("urlmon.dll", CharSet = CharSet.Ansi)]
        public static extern int UrlMkGetSessionOption(int dwOption, StringBuilder pBuffer, int dwBufferLength, ref int pdwBufferLength, int dwReserved);

        /// <summary>
        /// すべてのトップレベルウィンドウを列挙する
        /// </summary>
        /// <param name="lpEnumFunc"></param>
        /// <param name="lParam"></param>
        /// <returns></returns>
        [DllImport("user32.dll", SetLastError = true)]
        public static extern int EnumWindows(EnumWindowsCallback lpEnumFunc, int lParam);

        /// <summary>
        /// ウィンドウを作成したスレッドのIdと、ウィンドウを作成したプロセスのIDを取得する
        /// </summary>
        /// <param name="hWnd">対象のウィンドウのハンドル</param>
        /// <param name="lpdwProcessId">作成したプロセスのIDを格納する整数型へのポインタ</param>
        /// <returns>ウィンドウを作成したスレッドのID</returns>
        [DllImport("user32.dll", SetLastError = true)]
        public static extern uint GetWindowThreadProcessId(IntPtr hWnd, out int lpdwProcessId);

        /// <summary>
        /// ウィンドウの可視状態を取得する
        /// </summary>
        /// <param name="hWnd">対象のウィンドウのハンドル</param>
        /// <returns>ウィンドウが可視状態ならTrue</returns>
        [DllImport("user32.dll", SetLastError = false)]
        public static extern int IsWindowVisible(IntPtr hWnd);

        /// <summary>
        /// 指定されたウィンドウプロシージャにメッセージを送信して、そのプロシージャがメッセージを処理し終えるまでそのスレッドにメッセージを送らない
        /// </summary>
        /// <param name="hWnd">メッセージを受信するウィンドウのハンドル</param>
        /// <param name="Msg">送信されるメッセージ</param>
        /// <param name="wParam">追加のメッセージ情報</param>
        /// <param name="lParam">追加のメッセージ情報</param>
        /// <returns>メッセージによって異なる</returns>
        [DllImport("user32.dll", SetLastError = false)]
        public static extern IntPtr SendMessage(IntPtr hWnd, uint Msg, IntPtr wParam, ref COPYDATASTRUCT lParam);

        /// <summary>
        /// WM_COPYDATAメッセージで送信するデータのタイプ
        /// </summary>
        public struct COPYDATASTRUCT
        {
            /// <summary>
            /// Application-defined value that lets the receiver tell payloads apart; it is passed
            /// as is.
            /// </summary>
            public IntPtr dwData;
            /// <summary>
            /// Size in bytes of the block at lpData, not a character count.
            /// </summary>
            public UInt32 cbData;
            /// <summary>
            /// The block must stay valid only until SendMessage returns, since that call blocks
            /// until the receiver has handled it.
            /// </summary>
            public IntPtr lpData;
        }

        /// <summary>
        /// EnumWindowsで使用するコールバック関数の型
        /// </summary>
        /// <param name="hWnd">トップレベルウィンドウのハンドル</param>
        /// <param name="lParam">アプリケーション定義の値</param>
        /// <returns>列挙ウィンドウがもう不要なら0、列挙の続行が希望なら0以外</returns>
        public delegate int EnumWindowsCallback(IntPtr hWnd, int lParam);
    }

}
