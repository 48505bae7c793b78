// Stand-in for Steamworks.NET's SteamUserStats: stats and achievements as they answer with Steam
// absent. Nothing is requested, stored or uploaded, and every call reports failure (false).
namespace Steamworks
{
    public static class SteamUserStats
    {
        public static bool RequestCurrentStats()
        {
            return false;
        }

        public static bool SetStat(string pchName, int nData)
        {
            return false;
        }

        public static bool SetAchievement(string pchName)
        {
            return false;
        }

        public static bool ClearAchievement(string pchName)
        {
            return false;
        }

        public static bool StoreStats()
        {
            return false;
        }

        public static bool ResetAllStats(bool bAchievementsToo)
        {
            return false;
        }
    }
}
