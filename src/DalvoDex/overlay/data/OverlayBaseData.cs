/*
 * Enums for overlay drawing: which edges a drawn position anchors to, whether a live chart draws
 * in realtime or shows everything, and what a volume NG entry matches.
 */
namespace DalvoDex.overlay.data
{
    /// <summary>
    /// 描画のターゲットにする位置を指定するモード
    /// </summary>
    public enum PositionMode
    {
        targetLeftTopRightBottom,
        targetBothLeftTop,
        targetBothRightBottom,
        targetTopFixed,
        targetBottomFixed
    }

    /// <summary>
    /// 描画タイプ
    /// </summary>
    public enum LiveChartViewEnum
    {
        realtime,
        allview
    }

    /// <summary>
    /// ボリュームNGコメントのタイプ
    /// </summary>
    public enum NGInfoType
    {
        id,
        comment,
        command
    }
}
