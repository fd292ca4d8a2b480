/*
 * Holds the serializable settings of one live-commentary session: a name, a type and a note id,
 * plus two nested blocks. The app block holds the schedule, launch command and window offsets, and
 * the media block selects the comment source. The constructors fill in both blocks and their
 * defaults, so code can set nested properties right away. clone builds a fresh instance one
 * property at a time and leaves Id unset.
 */
using System;

using Quarivex.lib.lib2ch;
using DalvoDex.overlay.NicoLiveAPI;

namespace DalvoDex.overlay.data
{
    /// <summary>
    /// 実況(リアライブ)1件の情報
    /// </summary>
    [Serializable]
    public class RealiveInfo
    {
        public string Id { get; set; }
        public string RealiveName { get; set; }
        public RealiveType realiveType { get; set; }
        public string tcNoteId { get; set; }
        /// <summary> 実況日時と起動アプリ、表示位置の情報 </summary>
        public RealiveAppInfo appInfo { get; set; }
        /// <summary> 実況媒体の情報 </summary>
        public LiveMediaInfo liveMedia { get; set; }

        /// <summary>
        /// Both nested blocks are created here, so appInfo and liveMedia are never null on a new
        /// instance. clone depends on this when it writes into info.appInfo and info.liveMedia.
        /// </summary>
        public RealiveInfo()
        {
            this.realiveType = RealiveType.normal;
            this.appInfo = new RealiveAppInfo();
            this.liveMedia = new LiveMediaInfo();
        }

        /// <summary>
        /// 複製(IDは呼び出し側で設定する)
        /// </summary>
        public RealiveInfo clone()
        {
            // Starting from new RealiveInfo() gives the copy its own appInfo and liveMedia
            // objects. Properties are then copied one by one, and Id stays null. Strings and
            // DateTime values are assigned directly. boardInfo and channelListInfo are not shared
            // by reference: they are set from clone() or from a rebuilt object.
            RealiveInfo info = new RealiveInfo();
            info.RealiveName = this.RealiveName;
            info.realiveType = this.realiveType;
            info.tcNoteId = this.tcNoteId;

            info.appInfo.liveDateFlag = this.appInfo.liveDateFlag;
            info.appInfo.liveDate = this.appInfo.liveDate;
            info.appInfo.isEndDate = this.appInfo.isEndDate;
            info.appInfo.endDate = this.appInfo.endDate;
            info.appInfo.AppPath = this.appInfo.AppPath;
            info.appInfo.Args = this.appInfo.Args;
            info.appInfo.positionMode = this.appInfo.positionMode;
            info.appInfo.diffLeft = this.appInfo.diffLeft;
            info.appInfo.diffTop = this.appInfo.diffTop;
            info.appInfo.diffRight = this.appInfo.diffRight;
            info.appInfo.diffBottom = this.appInfo.diffBottom;

            info.liveMedia.media = this.liveMedia.media;
            info.liveMedia.boardType = this.liveMedia.boardType;
            // When the source has no board, the copy's boardInfo stays null, because the
            // LiveMediaInfo constructor never sets it.
            if (this.liveMedia.boardInfo != null)
            {
                info.liveMedia.boardInfo = this.liveMedia.boardInfo.clone();
            }
            info.liveMedia.thread = this.liveMedia.thread;
            info.liveMedia.useRegExp = this.liveMedia.useRegExp;
            info.liveMedia.HashTag = this.liveMedia.HashTag;
            if (this.liveMedia.channelListInfo != null)
            {
                // NicoChannelListInfo.cloneは基底クラスを返すので、ラジオはradikoIdごと作り直す
                NicoChannelListInfo channel = this.liveMedia.channelListInfo;
                // The cast to NicoRadioChannelListInfo requires every radio-type channel to
                // actually be that subclass; a plain NicoChannelListInfo of radio type would throw
                // InvalidCastException here. Only the five fields assigned below are carried over
                // to the rebuilt object.
                if (channel.channelType == NicoChannelType.radio)
                {
                    NicoRadioChannelListInfo radio = new NicoRadioChannelListInfo();
                    radio.channelId = channel.channelId;
                    radio.no = channel.no;
                    radio.channelName = channel.channelName;
                    radio.videoId = channel.videoId;
                    radio.radikoId = ((NicoRadioChannelListInfo)channel).radikoId;
                    info.liveMedia.channelListInfo = radio;
                }
                else
                {
                    // Non-radio channels use the base clone, so the copy's channelListInfo is a
                    // NicoChannelListInfo as returned by that method.
                    info.liveMedia.channelListInfo = channel.clone();
                }
            }
            return info;
        }
    }

    /// <summary>
    /// 実況日時・起動アプリ・表示位置
    /// </summary>
    [Serializable]
    public class RealiveAppInfo
    {
        public bool liveDateFlag { get; set; }
        public DateTime liveDate { get; set; }
        public bool isEndDate { get; set; }
        public DateTime endDate { get; set; }
        public string AppPath { get; set; }
        public string Args { get; set; }
        public PositionMode positionMode { get; set; }
        /// <summary>
        /// The four diff values are plain ints that clone copies one by one, alongside
        /// positionMode.
        /// </summary>
        public int diffLeft { get; set; }
        public int diffTop { get; set; }
        public int diffRight { get; set; }
        public int diffBottom { get; set; }
    }

    /// <summary>
    /// 実況媒体(2ch・Twitter・ニコニコ実況)
    /// </summary>
    [Serializable]
    public class LiveMediaInfo
    {
        public LiveMediaEnum media { get; set; }
        public Board2chType boardType { get; set; }
        /// <summary>
        /// boardInfo is left null by the constructor, which is why RealiveInfo.clone checks it
        /// before cloning.
        /// </summary>
        public Board2chInfo boardInfo { get; set; }
        public string thread { get; set; }
        public bool useRegExp { get; set; }
        public string HashTag { get; set; }
        public NicoChannelListInfo channelListInfo { get; set; }

        /// <summary>
        /// A new media block defaults to LiveMediaEnum.live2ch on Board2chType.net. Every other
        /// property keeps its type default: null strings and objects, false for useRegExp.
        /// </summary>
        public LiveMediaInfo()
        {
            this.media = LiveMediaEnum.live2ch;
            this.boardType = Board2chType.net;
        }
    }
}
