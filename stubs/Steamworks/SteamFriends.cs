// Stand-in for Steamworks.NET's SteamFriends: with Steam absent there is no overlay to open, so the
// call does nothing.
namespace Steamworks
{
    public static class SteamFriends
    {
        public static void ActivateGameOverlayToStore(AppId_t nAppID, EOverlayToStoreFlag eFlag)
        {
        }
    }
}
