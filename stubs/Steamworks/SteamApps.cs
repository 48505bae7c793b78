// Stand-in for Steamworks.NET's SteamApps: with Steam absent no game language is set, so the
// language is the empty string.
namespace Steamworks
{
    public static class SteamApps
    {
        public static string GetCurrentGameLanguage()
        {
            return string.Empty;
        }
    }
}
