/*
 * Kinds of 2ch board, valued net 0, sc 1 and open 2.
 */
using Quarivex.lib.log;

namespace Quarivex.lib.lib2ch
{
    public enum Board2chType
    {
        net,
        sc,
        open,
    }
}
