/*
 * Serializable option and state classes for the player: overlay text settings, graph colours and
 * toggles, an account option, penalty filters, window layout, and the media to play. Each
 * constructor fills defaults, so a new object is usable without further setup. The clone methods
 * build a fresh object and copy every property by hand. PlayMediaInfo.clone also copies each track
 * into a new TrackInfo, so the clone's track list and track objects are separate from the
 * original's.
 */
using System;
using System.Collections.Generic;

namespace DalvoDex.player.data
{
    [Serializable]
    public class OverlayOption
    {
        public bool isOverlayEnabled { get; set; }
        public string overlayPath { get; set; }
        public string liveCommentPath { get; set; }
        public bool notChangeAAFlag { get; set; }
        public string AAChars { get; set; }
        public int leastAACharCount { get; set; }

        public OverlayOption()
        {
            this.isOverlayEnabled = false;
            this.overlayPath = "";
            this.liveCommentPath = "";
            this.notChangeAAFlag = false;
            this.AAChars = "";
            this.leastAACharCount = 10;
        }
    }

    [Serializable]
    public class GraphViewOption
    {
        /// <summary>
        /// Default colours are colour names held as strings. The constructor applies them, so a new
        /// GraphViewOption shows the comment graph and time line but not the sum graph.
        /// </summary>
        public const string defaultCommentGraphColor = "blue";
        public const string defaultTimeLineColor = "red";
        public const string defaultSumGraphColor = "green";

        public const bool defaultIsTimeLine = true;
        public const bool defaultIsSumGraph = false;

        public string commentGraphColor { get; set; }

        public bool isTimeLine { get; set; }
        public string timeLineColor { get; set; }

        public bool isSumGraph { get; set; }
        public string sumGraphColor { get; set; }

        public GraphViewOption()
        {
            this.commentGraphColor = defaultCommentGraphColor;
            this.isTimeLine = defaultIsTimeLine;
            this.timeLineColor = defaultTimeLineColor;
            this.isSumGraph = defaultIsSumGraph;
            this.sumGraphColor = defaultSumGraphColor;
        }

        /// <summary>
        /// Copies all five properties. They are strings and bools, so the copy shares no mutable
        /// state with the source.
        /// </summary>
        public GraphViewOption clone()
        {
            GraphViewOption option = new GraphViewOption();
            option.commentGraphColor = this.commentGraphColor;
            option.isSumGraph = this.isSumGraph;
            option.isTimeLine = this.isTimeLine;
            option.sumGraphColor = this.sumGraphColor;
            option.timeLineColor = this.timeLineColor;

            return option;
        }


    }

    [Serializable]
    public class NicoOption
    {
        public bool isUsed { get; set; }
        public string accountName { get; set; }
        public string password { get; set; }

        /// <summary>
        /// Account name and password default to null rather than empty, so readers must handle
        /// null.
        /// </summary>
        public NicoOption()
        {
            this.isUsed = false;
            this.accountName = null;
            this.password = null;
        }
    }

    [Serializable]
    public class PenaltyOutOption
    {
        public bool isCountFilter { get; set; }
        public PenaltyOut countFilter { get; set; }

        public bool isCommandFilter { get; set; }
        public List<PenaltyOut> commandFilterList { get; set; }

        /// <summary>
        /// Both filters start off, and countFilter and commandFilterList start null. Code that
        /// turns a flag on must also supply the matching filter object or list.
        /// </summary>
        public PenaltyOutOption()
        {
            this.isCommandFilter = false;
            this.isCountFilter = false;
            this.countFilter = null;
            this.commandFilterList = null;
        }
    }

    [Serializable]
    public class PenaltyOut
    {
        public PenaltyOutType type{get;set;}
        public int limitCount { get; set; }
        public string command { get; set; }

        /// <summary>
        /// Field-by-field copy of all three properties into a new instance.
        /// </summary>
        public PenaltyOut clone()
        {
            PenaltyOut penaltyOut = new PenaltyOut();
            penaltyOut.command = this.command;
            penaltyOut.limitCount = this.limitCount;
            penaltyOut.type = this.type;

            return penaltyOut;
        }
    }

    [Serializable]
    public class PlayerInfo
    {
        public int left { get; set; }
        public int top { get; set; }
        public int width { get; set; }
        public int height { get; set; }
        public int rightWidth { get; set; }
        public int playTimeWidth { get; set; }
        public int commentWidth { get; set; }
        public int commentDateWidth { get; set; }
        public int groupListWidth { get; set; }
        public int volume { get; set; }

        /// <summary>
        /// Copies all ten layout and volume values into a new instance.
        /// </summary>
        public PlayerInfo clone()
        {
            PlayerInfo playerInfo = new PlayerInfo();
            playerInfo.left = this.left;
            playerInfo.top = this.top;
            playerInfo.width = this.width;
            playerInfo.height = this.height;
            playerInfo.rightWidth = this.rightWidth;
            playerInfo.playTimeWidth = this.playTimeWidth;
            playerInfo.commentWidth = this.commentWidth;
            playerInfo.commentDateWidth = this.commentDateWidth;
            playerInfo.groupListWidth = this.groupListWidth;
            playerInfo.volume = this.volume;
            return playerInfo;
        }

    }

    [Serializable]
    public class PlayMediaInfo
    {
        /// <summary>
        /// mediaType decides which fields are meaningful: fileName for movie, and DVDDrive with
        /// trackList for dvd.
        /// </summary>
        public PlayerMediaType mediaType { get; set; }
        public string fileName { get; set; }

        public string DVDDrive { get; set; }
        public List<DalvoDex.player.core.TrackInfo> trackList { get; set; }

        public PlayMediaInfo(string mediaFileName)
        {
            this.fileName = mediaFileName;
            mediaType = PlayerMediaType.movie;
        }

        public PlayMediaInfo(string dvddrive, List<DalvoDex.player.core.TrackInfo> trackList)
        {
            mediaType = PlayerMediaType.dvd;
            this.DVDDrive = dvddrive;
            this.trackList = trackList;
        }

        /// <summary>
        /// Private, so outside code must use one of the two public constructors, and each of them
        /// sets mediaType.
        /// </summary>
        private PlayMediaInfo() { }

        /// <summary>
        /// Returns null when mediaType is neither movie nor dvd. A movie clone carries only
        /// fileName.
        /// </summary>
        public PlayMediaInfo clone()
        {
            PlayMediaInfo playInfo = null;

            if (this.mediaType == PlayerMediaType.movie)
            {
                playInfo = new PlayMediaInfo(this.fileName);
            }
            else if (this.mediaType == PlayerMediaType.dvd)
            {
                // The tracks are copied rather than shared, so editing commentTarget on the clone
                // leaves the original untouched.
                List<DalvoDex.player.core.TrackInfo> newTrackList = trackInfoClone(this.trackList);
                playInfo = new PlayMediaInfo(this.DVDDrive, newTrackList);
            }

            return playInfo;
        }

        /// <summary>
        /// trackList must not be null, because Count is read at once. Each element goes into a new
        /// TrackInfo filled by its copy method, and order is kept.
        /// </summary>
        public List<DalvoDex.player.core.TrackInfo> trackInfoClone(List<DalvoDex.player.core.TrackInfo> trackList)
        {
            List<DalvoDex.player.core.TrackInfo> newTrackList = new List<DalvoDex.player.core.TrackInfo>();
            for (int i = 0; i < trackList.Count; i++)
            {
                DalvoDex.player.core.TrackInfo track = trackList[i];
                DalvoDex.player.core.TrackInfo newTrack = new DalvoDex.player.core.TrackInfo();
                newTrack.copy(track);
                newTrackList.Add(newTrack);
            }

            return newTrackList;
        }
    }

}
