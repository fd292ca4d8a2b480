/*
 * Serializable player message kinds, numbered 0 to 6 in declaration order, with playerError set
 * apart at 999.
 */
using System;

namespace DalvoDex.player.message
{
    [Serializable]
    public enum PlayerMessageType
    {
        commandLine,
        favoriteAdd,
        groupModify,
        groupStart,
        favoriteModify,
        playerEnd,
        optionModify,
        playerError = 999
    }
}
