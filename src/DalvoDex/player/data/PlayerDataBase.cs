using System;
using DalvoDex.player.utils;

namespace DalvoDex.player.data
{
    /// <summary>
    /// 番組プレーヤー起動モード
    /// </summary>
    public enum PlayerMode
    {
        /// <summary> 手動プレー </summary>
        newfile,
        /// <summary> お気に入りプレー </summary>
        favorite,
        /// <summary> グループプレー </summary>
        group,
        /// <summary> ダイレクトプレー </summary>
        directplay
    }

    /// <summary>
    /// お気に入りの種類
    /// </summary>
    public enum FavoriteType
    {
        /// <summary> フォルダ </summary>
        folder,
        /// <summary> お気に入り </summary>
        favorite
    }

    /// <summary>
    /// コメントのファイルタイプ
    /// </summary>
    public enum CommentFileType
    {
        /// <summary> TC独自のニコ生コメント形式 </summary>
        nico,
        /// <summary> Ocelird形式 </summary>
        himawari,
        /// <summary> ももたろ形式 </summary>
        momo,
        /// <summary> TCPortalから読み込む、サブ無しのコメント形式（動画はSD扱い） </summary>
        nosub
    }

    /// <summary>
    /// コメントのメディアタイプ
    /// </summary>
    public enum CommentMediaType
    {
        /// <summary> URLアドレス対象のコメント </summary>
        commentUrl,
        /// <summary> realive履歴 </summary>
        realiveHistory,
        /// <summary> ローカルファイル </summary>
        localFile
    }

    /// <summary>
    /// コメントのシフトモード
    /// </summary>
    public enum CommentShiftMode
    {
        /// <summary> シフト無し </summary>
        noShift,
        /// <summary> 前シフトコメント </summary>
        prevShift,
        /// <summary> 後シフトコメント </summary>
        backShift,
        /// <summary> 任意の時間に設定 </summary>
        setTime,
    }

    /// <summary>
    /// お気に入りファイルのメディアタイプ(Mediaのtype属性)
    /// </summary>
    public enum PlayMediaType
    {
        video = 0,
        dvd = 1
    }

    /// <summary>
    /// 番組プレイヤーを起動した際のプロセスタイプ
    /// </summary>
    public enum PlayerProcessTypeEnum
    {
        /// <summary> 新規（target軸） </summary>
        newplay,
        /// <summary> お気に入り（favorite軸） </summary>
        favorite,
        /// <summary> グループ（group軸） </summary>
        group,
    }

    /// <summary>
    /// TCPortalからコメントを読み込む、または、RealiveHistoryを読み込むモード
    /// </summary>
    [Serializable]
    public enum LoadCommentMode
    {
        /// <summary> ローカルファイルを読み込む </summary>
        local,
        /// <summary> TCPortalからダウンロードする </summary>
        portal,
    }
}
