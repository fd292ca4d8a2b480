using System;
using System.Text;
using System.Runtime.InteropServices;

namespace DalvoDex.player.utils
{
    /// <summary>
    /// Wrappers over the WinINet cookie store shared with Internet Explorer.
    /// </summary>
    class HttpUtils
    {
        /// <summary>
        /// <para>クッキーを取得</para>
        /// </summary>
        /// <remarks>
        /// クッキーのKeyをトークンにして&でつなげているので、Valueの名前が同じ場合Valueが上書きされる。
        ///     クッキーが
        ///         Key:GUID ; Value:8De0f4abcdee663022c ; 
        ///         Key:USERCOOKIE_GUID ; Value:800a8c004db5f9acdc ; 
        ///     の場合
        ///         GUID=8De0f4abcdee663022c,USERCOOKIE_GUID=800a8c004db5f9acdc
        ///     が取得できる。
        /// </remarks>

        [DllImport("wininet.dll", EntryPoint = "InternetGetCookie")]
        private static extern Boolean InternetGetCookie(
            string lpszUrl,
            string lpszCookieName,
            StringBuilder lpCookieData,
            ref uint lpdwSize);

        /// <summary>
        /// IEで保存されているクッキーを取得する
        /// </summary>
        /// <param name="url">取得するクッキーのURL。この上位ディレクトリを含まない。(ドメインがあればOK)</param>
        /// <returns>クッキー</returns>
        public static string getIECookie(string url)
        {
            // The buffer starts at 4096 characters. size passes that capacity in and comes back
            // holding the length the call needs.
            StringBuilder ck = new StringBuilder(new string(' ', 4096), 4096);
            uint size = (uint)ck.Length;
            InternetGetCookie(url, null, ck, ref size);
            if (size > 4096)
            {//4096文字を超えている場合はsizeに格納されているサイズバッファを確保して再取得
                ck.Capacity = (int)size;
                InternetGetCookie(url, null, ck, ref size);
            }
            // Every ';' becomes ',', e.g. "a=1; b=2" is returned as "a=1, b=2".
            return ck.ToString().Replace(";", ",");
        }

        /// <summary>
        /// <para>クッキーを設定</para>
        /// <para>同じクッキー名の場合、上書きされる。</para>
        /// <para>有効期限がすぎているクッキーを消したいときは、再度同じキーに設定しなおす。</para>
        /// </summary>
        /// <param name="lpszUrl">クッキーを設定するURL。</param>
        /// <param name="lpszCookieName">設定するクッキーの名前。</param>
        /// <param name="lpszCookieData">
        /// <para>lpszCookieNameに設定する値。</para>
        /// <para>lpszCookieNameがNULLでない場合は、lpszCookieNameを使用すると、
        /// lpszCookieDataの値は無視される。</para>
        /// <para>lpszCookieNameがnullのときは、
        /// lpszCookieDataに、set-cookie header形式の文字列を入れること。</para>
        /// </param>
        /// <returns>設定できたかのフラグ。</returns>
        /// <remarks>
        /// 有効期限がすぎているクッキーを消したいときは、同じキーを再度設定しなおす。
        /// lpszCookieDataに「ExpiresValue=Sun, 06-Nov-1994 08:49:37 GMT」のような期限切れの値を入れる。
        /// </remarks>
        [DllImport("wininet.dll", EntryPoint = "InternetSetCookie")]
        private static extern bool InternetSetCookie(string lpszUrl, string lpszCookieName, string lpszCookieData);
    }
}
