/*
 * Declares a tip condition evaluated against a level and the levels manager.
 */
namespace ValvaZa.Tips
{
    public interface ITipCondition
    {
        bool IsConditionMet(Level level, LevelsManager levelsManager);
    }
}
