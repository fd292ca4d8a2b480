/*
 * Enums for realive data: whether history comes from the player or the overlay, the record kind,
 * category versus entry, the live source media, and the automatic thread selection mode.
 */
using DalvoDex.player.utils;
using DalvoDex.player.data;

namespace DalvoDex.overlay.data
{
    public enum RealiveHistoryType
    {
        player,
        overlay,
    }

    public enum RealiveType
    {
        normal,
        tcnote,
    }

    public enum RealiveDataType
    {
        category,
        realive
    }

    public enum LiveMediaEnum
    {
        live2ch,
        twitter,
        liveNico
    }

    public enum AutoThreadSelectMode
    {
        none,
        newest,
        oldest,
        most,
        fewest
    }
}
