using System;

namespace DalvoDex.player.data
{
    /// <summary>
    /// コメント表示ペナルティを受けた後の外出しの種類
    /// </summary>
    [Serializable]
    public enum PenaltyOutType
    {
        /// <summary> 連続投稿ペナルティで外出し </summary>
        countfilter,
        /// <summary> たくさんor連続投稿ペナルティで外出し </summary>
        commandfilter
    }

    /// <summary>
    /// コメント投稿後にflvplayer組み込みのproxyフォーマットを使う場合に動的メソッド(delegate)の呼び出し代理
    /// </summary>
    public delegate void PostCommentInvoke();

    /// <summary>
    /// コメント投稿後にflvplayer組み込みのproxyフォーマットを使う場合にコメント結果を返すdelegate
    /// </summary>
    /// <param name="nRet"></param>
    public delegate void PostCommentResult(int nRet);

    /// <summary>
    /// コメントプレーヤー側に於けるコメント情報クラス委譲
    /// </summary>
    public delegate void CommentUpdateDelegate();
}
