/*
 * Describes one comment source of a favourite: where comments come from (media type, URL, file or
 * re-live history), how many to fetch, an optional posting time range and a list of time-shift
 * entries. All three classes are marked Serializable. CommentUrlInfo.clone builds a new object
 * through the constructor, copies the range values into it, clones each shift entry and calls
 * clone on the re-live history.
 */
using System;
using System.Collections.Generic;

using DalvoDex.overlay.data;

namespace DalvoDex.player.data
{
    /// <summary>
    /// お気に入りのコメント取得元1件分の情報
    /// </summary>
    [Serializable]
    public class CommentUrlInfo
    {
        public CommentMediaType commentMediaType { get; set; }
        public string commentUrl { get; set; }
        public CommentFileType commentFileType { get; set; }
        public RealiveHistory realiveHistory { get; set; }
        public string commentFilePath { get; set; }
        /// <summary>
        /// Passed as the count to loadLocalComment when the player loads comments; direct play sets
        /// it to 1000.
        /// </summary>
        public int commentCount { get; set; }
        /// <summary> 投稿範囲を使うかどうか </summary>
        public bool isPostCommentRange { get; set; }
        /// <summary>
        /// The constructor gives a fresh range with both times at 0, which clone fills value by
        /// value.
        /// </summary>
        public PostCommentRange postCommentRange { get; set; }
        /// <summary> コメント時差情報 </summary>
        public List<CommentShiftInfo> commentShiftList { get; set; }

        /// <summary>
        /// The constructor always creates postCommentRange and commentShiftList, so clone can write
        /// into them without null checks; the media type defaults to commentUrl.
        /// </summary>
        public CommentUrlInfo()
        {
            this.commentMediaType = CommentMediaType.commentUrl;
            this.isPostCommentRange = false;
            this.postCommentRange = new PostCommentRange();
            this.commentShiftList = new List<CommentShiftInfo>();
        }

        /// <summary>
        /// 元と何も共有しない複製
        /// </summary>
        public CommentUrlInfo clone()
        {
            CommentUrlInfo info = new CommentUrlInfo();
            info.commentMediaType = this.commentMediaType;
            info.commentUrl = this.commentUrl;
            info.commentFileType = this.commentFileType;
            // A null history stays null in the copy.
            if (this.realiveHistory != null)
            {
                info.realiveHistory = this.realiveHistory.clone();
            }
            info.commentFilePath = this.commentFilePath;
            info.commentCount = this.commentCount;
            info.isPostCommentRange = this.isPostCommentRange;
            // The range is copied field by field into the copy's own range object, so the two
            // ranges are never the same object.
            info.postCommentRange.startTime = this.postCommentRange.startTime;
            info.postCommentRange.endTime = this.postCommentRange.endTime;
            // Each shift entry is cloned, so adding to, removing from or editing the copy's list
            // leaves this one unchanged.
            foreach (CommentShiftInfo shiftInfo in this.commentShiftList)
            {
                info.commentShiftList.Add(shiftInfo.clone());
            }
            return info;
        }
    }

    /// <summary>
    /// コメント投稿範囲
    /// </summary>
    [Serializable]
    public class PostCommentRange
    {
        public int startTime { get; set; }
        public int endTime { get; set; }
    }

    /// <summary>
    /// コメント時差情報
    /// </summary>
    [Serializable]
    public class CommentShiftInfo
    {
        /// <summary> この位置(vpos)から後のコメントに適用する </summary>
        public int targetPosition { get; set; }
        public CommentShiftMode mode { get; set; }
        public int shift { get; set; }
        public int viewPos { get; set; }

        /// <summary>
        /// Copies all four properties into a new entry, used by CommentUrlInfo.clone.
        /// </summary>
        public CommentShiftInfo clone()
        {
            CommentShiftInfo info = new CommentShiftInfo();
            info.targetPosition = this.targetPosition;
            info.mode = this.mode;
            info.shift = this.shift;
            info.viewPos = this.viewPos;
            return info;
        }
    }
}
