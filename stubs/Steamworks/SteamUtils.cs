// Stand-in for Steamworks.NET's SteamUtils: with Steam absent there is no overlay.
namespace Steamworks
{
    public static class SteamUtils
    {
        public static bool IsOverlayEnabled()
        {
            return false;
        }
    }
}
