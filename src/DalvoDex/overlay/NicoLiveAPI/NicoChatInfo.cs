namespace DalvoDex.overlay.NicoLiveAPI
{
}
