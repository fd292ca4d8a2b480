using System;

namespace DalvoDex.player.core
{
    /// <summary>
    /// DVDのトラック(チャプター)情報
    /// </summary>
    [Serializable]
    public class TrackInfo
    {
        /// <summary> トラック名 </summary>
        public string TrackName { get; set; }
        /// <summary> コメント取得先のアドレス </summary>
        public string SourceURL { get; set; }
        /// <summary> コメント対象のトラックかどうか </summary>
        public bool commentTarget { get; set; }

        /// <summary>
        /// 他のトラック情報の内容を写す
        /// </summary>
        public void copy(TrackInfo trackInfo)
        {
            this.TrackName = trackInfo.TrackName;
            this.SourceURL = trackInfo.SourceURL;
            this.commentTarget = trackInfo.commentTarget;
        }
    }
}
