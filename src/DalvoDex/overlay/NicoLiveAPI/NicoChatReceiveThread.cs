using System.Net.Sockets;
using DalvoDex.player.utils;

namespace DalvoDex.overlay.NicoLiveAPI
{
}
