/*
 * Declares four achievement contracts: a system with initialise, clear-all and complete-all calls,
 * a boolean achievement, an integer-progress achievement, and a Steam API name.
 */
namespace ValvaZa.Achievements
{
    public interface IAchievementSystem
    {
        void Initialize();
        void ClearAll();
        void CompleteAll();
    }

    public interface IBooleanAchievement
    {
        void SetCompleted();
    }

    public interface IIntAchievement
    {
        void SetProgress(int progress);
    }

    public interface ISteamAchievement
    {
        string ApiName { get; }
    }
}
