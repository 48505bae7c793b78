/*
 * Stores achievement state in PlayerPrefs and mirrors it to Steam user stats once the stats API is
 * usable. Achievements register here and route their set and clear calls back to this class. Each
 * change is saved locally first, then applied through SteamUserStats, and stored to the server
 * only when upload is requested. Initialize, run after SteamManager is ready, requests stats; when
 * they arrive, Steam calls are enabled and every stored value is replayed.
 */
using System.Collections.Generic;
using UnityEngine;

namespace ValvaZa.Achievements
{
    public class SteamAchievementSystem : IAchievementSystem
    {
        /// <summary>
        /// This stays false until the stats-received callback fires, so earlier Steam calls are
        /// skipped and rely on the later replay from PlayerPrefs.
        /// </summary>
        public bool StatsApiAvailable
        {
            get
            {
                return SteamManager.Initialized && statsReceived;
            }
        }
        
        protected Steamworks.Callback<Steamworks.UserStatsReceived_t> userStatsReceivedCallback;

        /// <summary>
        /// These are sets, so registering the same instance twice adds it only once.
        /// </summary>
        private HashSet<ISteamBooleanAchievement> booleanAchievements = new();
        private HashSet<ISteamIntAchievement> intAchievements = new();

        private bool statsReceived = false;

        public void RegisterBooleanAchievement(ISteamBooleanAchievement achievement)
        {
            booleanAchievements.Add(achievement);
        }

        public void RegisterIntAchievement(ISteamIntAchievement achievement)
        {
            intAchievements.Add(achievement);
        }

        /// <summary>
        /// Resets Steam stats (the true argument also resets achievements), then clears every
        /// registered achievement locally and on Steam, followed by a single store.
        /// </summary>
        public void ClearAll()
        {
            if (StatsApiAvailable)
            {
                Steamworks.SteamUserStats.ResetAllStats(true);
            }

            foreach (var achievement in booleanAchievements)
            {
                achievement.Clear();
            }

            foreach (var achievement in intAchievements)
            {
                achievement.Clear();
            }

            UploadToSteam();
        }

        /// <summary>
        /// Each setter gets false so Steam is stored once at the end rather than once per
        /// achievement; int.MaxValue is the largest progress an int can hold.
        /// </summary>
        public void CompleteAll()
        {
            foreach (var achievement in booleanAchievements)
            {
                achievement.SetCompleted(false);
            }

            foreach (var achievement in intAchievements)
            {
                achievement.SetProgress(int.MaxValue, false);
            }

            UploadToSteam();
        }

        /// <summary>
        /// Removes the local key and clears the achievement on Steam, but does not call StoreStats;
        /// ClearAll stores afterwards.
        /// </summary>
        public void ClearAchievement(ISteamAchievement achievement)
        {
            PlayerPrefs.DeleteKey(GetPrefsKey(achievement));
            PlayerPrefs.Save();

            if (StatsApiAvailable)
            {
                Steamworks.SteamUserStats.ClearAchievement(achievement.ApiName);
            }
        }

        public void SetBooleanAchievementCompleted(ISteamBooleanAchievement achievement, bool uploadToSteam)
        {
            // The value 1 marks completion; the replay checks for exactly this value.
            PlayerPrefs.SetInt(GetPrefsKey(achievement), 1);
            PlayerPrefs.Save();

            if (StatsApiAvailable)
            {
                Steamworks.SteamUserStats.SetAchievement(achievement.ApiName);
            }

            if (uploadToSteam)
            {
                UploadToSteam();
            }

            Debug.Log("Steam achievements - " + achievement.ApiName + " set completed");
        }

        public void SetIntAchievementProgress(ISteamIntAchievement achievement, int progress, bool uploadToSteam)
        {
            PlayerPrefs.SetInt(GetPrefsKey(achievement), progress);
            PlayerPrefs.Save();

            if (StatsApiAvailable)
            {
                Steamworks.SteamUserStats.SetStat(achievement.StatApiName, progress);
            }

            if (uploadToSteam)
            {
                UploadToSteam();
            }

            Debug.Log(string.Format("Steam achievements - {0} set progress {1}", achievement.ApiName, progress));
        }

        public void Initialize()
        {
            if (!SteamManager.Initialized)
            {
                Debug.LogWarning("Steam achievements not initializing due to SteamManager not initialized");
                return;
            }

            // The callback argument is ignored; any stats-received event sets the flag and
            // triggers the replay.
            userStatsReceivedCallback = Steamworks.Callback<Steamworks.UserStatsReceived_t>.Create(_ =>
            {
                statsReceived = true;
                UploadStoredValuesToSteam();
            });

            Steamworks.SteamUserStats.RequestCurrentStats();
        }

        public void UploadToSteam()
        {
            if (StatsApiAvailable)
            {
                Steamworks.SteamUserStats.StoreStats();
            }
        }

        /// <summary>
        /// For ApiName "WIN", the key is "SteamAchievements_WIN".
        /// </summary>
        private string GetPrefsKey(ISteamAchievement achievement)
        {
            return "SteamAchievements_" + achievement.ApiName;
        }

        private void UploadStoredValuesToSteam()
        {
            if (!StatsApiAvailable)
            {
                return;
            }

            foreach (var achievement in booleanAchievements)
            {
                var key = GetPrefsKey(achievement);
                // A missing key reads as 0, so achievements never completed locally are left
                // unchanged on Steam.
                if (PlayerPrefs.GetInt(key) == 1)
                {
                    Steamworks.SteamUserStats.SetAchievement(achievement.ApiName);
                }
            }

            foreach (var achievement in intAchievements)
            {
                var key = GetPrefsKey(achievement);
                // Every int stat is sent, with 0 for achievements that were never stored locally.
                Steamworks.SteamUserStats.SetStat(achievement.StatApiName, PlayerPrefs.GetInt(key));
            }

            UploadToSteam();
        }
    }
}
