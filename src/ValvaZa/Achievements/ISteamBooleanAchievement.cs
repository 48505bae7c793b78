/*
 * A Steam achievement that is either complete or not, identified by its API name. It registers
 * itself with the achievement system when constructed and forwards completing and clearing to that
 * system.
 */
namespace ValvaZa.Achievements
{
    public class ISteamBooleanAchievement : IBooleanAchievement, ISteamAchievement
    {
        public string ApiName { get; private set; }

        private readonly SteamAchievementSystem steamAchievements;

        public ISteamBooleanAchievement(SteamAchievementSystem steamAchievements, string achievementApiName)
        {
            this.steamAchievements = steamAchievements;
            this.ApiName = achievementApiName;

            // Registration lets the system's bulk operations and its startup replay include this
            // achievement.
            steamAchievements.RegisterBooleanAchievement(this);
        }

        /// <summary>
        /// This form always uploads to Steam at once; pass false to the overload to batch changes.
        /// </summary>
        public void SetCompleted()
        {
            SetCompleted(true);
        }

        public void SetCompleted(bool uploadToSteam)
        {
            steamAchievements.SetBooleanAchievementCompleted(this, uploadToSteam);
        }

        public void Clear()
        {
            steamAchievements.ClearAchievement(this);
        }
    }
}
