/*
 * Declares an aggression scale and a group AI contract driven by beats and closed time windows.
 */
using MibeNo.GameDataSystem;

namespace EnemyAISystems
{
    /// <summary>
    /// Explicit values step by 10 and do not follow distance order.
    /// </summary>
    public enum AggressionLevel
    {
        LongDistance = 0,
        StandStill = 10,
        CloseDistance = 20,
        MediumDistance = 30
    }

    public interface IGroupBrain
    {
        int Priority { get; }
        
        void UpdateState();
        void OnWindowClosed(TimedEvent timedEvent, TimeWindowManager.WindowResult windowResult);
        void OnBeat(TimedEvent timedEvent);
        bool CanBeUsed();
    }
}
