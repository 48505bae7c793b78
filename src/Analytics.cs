/*
 * Sets Steam user stats when the demo starts or completes, and does nothing when the Steam stats
 * API is unavailable.
 */
using Steamworks;
using UnityEngine;

public static class Analytics
{
    static string DemoStartedStatName => "analytics_demo_started";
    static string DemoCompletedStatName => "analytics_demo_completed";

    /// <summary>
    /// Treated as unavailable when the achievement system has no Steam system.
    /// </summary>
    static bool StatsApiAvailable => GameManager.Instance.Achievements.SteamAchievementSystem?.StatsApiAvailable ?? false;

    public static void NotifyDemoStarted()
    {
        if (!StatsApiAvailable) return;

        SteamUserStats.SetStat(DemoStartedStatName, 1);
        SteamUserStats.StoreStats();
        Debug.Log("Steam analytics - Notify demo started");
    }

    public static void NotifyDemoCompleted()
    {
        if (!StatsApiAvailable) return;

        // Completing also sets the started stat, so a completion is recorded even if the start was
        // never stored.
        SteamUserStats.SetStat(DemoStartedStatName, 1);
        SteamUserStats.SetStat(DemoCompletedStatName, 1);
        SteamUserStats.StoreStats();
        Debug.Log("Steam analytics - Notify demo completed");
    }
}
