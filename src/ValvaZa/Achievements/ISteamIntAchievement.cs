/*
 * A progress-based Steam achievement that holds an achievement API name and the name of the stat
 * that carries its progress. It registers itself with the achievement system when constructed and
 * forwards progress updates and clearing to that system.
 */
namespace ValvaZa.Achievements
{
    public class ISteamIntAchievement : IIntAchievement, ISteamAchievement
    {
        public string ApiName { get; private set; }
        /// <summary>
        /// Progress is written to this stat, while ApiName keys local storage and Steam clearing.
        /// </summary>
        public string StatApiName { get; private set; }

        private readonly SteamAchievementSystem steamAchievements;

        public ISteamIntAchievement(SteamAchievementSystem steamAchievements, string achievementApiName, string statApiName)
        {
            this.steamAchievements = steamAchievements;
            this.ApiName = achievementApiName;
            this.StatApiName = statApiName;

            steamAchievements.RegisterIntAchievement(this);
        }

        public void Clear()
        {
            steamAchievements.ClearAchievement(this);
        }

        /// <summary>
        /// This form uploads to Steam immediately; call the two-argument form with false to batch
        /// several changes into one later store.
        /// </summary>
        public void SetProgress(int progress)
        {
            SetProgress(progress, true);
        }

        public void SetProgress(int progress, bool uploadToSteam)
        {
            steamAchievements.SetIntAchievementProgress(this, progress, uploadToSteam);
        }
    }
}
