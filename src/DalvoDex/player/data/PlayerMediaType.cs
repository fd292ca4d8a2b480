/*
 * Player media kinds, numbered movie 0 and dvd 1 in declaration order.
 */
using System.Windows.Forms;
using DalvoDex.player.utils;

namespace DalvoDex.player.data
{
    public enum PlayerMediaType
    {
        movie,
        dvd
    }
}
