using System.Collections.Concurrent;
using System.Web;
using System.Web.Script.Serialization;

namespace DalvoDex.overlay.NicoLiveAPI
{
    /// <summary>
    /// ニコ生チャンネルのタイプを識別
    /// </summary>
    public enum NicoChannelType
    {
        /// <summary> 地デジ </summary>
        tv,
        /// <summary> BS・CS </summary>
        bs,
        /// <summary> ラジオ </summary>
        radio
    }
}
