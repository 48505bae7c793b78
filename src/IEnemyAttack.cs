/*
 * Extends IAttack with an attack type, gameplay and visual preparation steps, and hooks for window
 * closing and beat end.
 */
using MibeNo.CharacterActionsSystem;

public interface IEnemyAttack : IAttack
{
    AttackType AttackType { get; }
    void OnWindowClose(TimedEvent timedEvent);
    void OnBeatEnd(TimeWindowManager.WindowResult windowResult);
    void Prepare(TimedEvent timedEvent);
    void VisualPrepare(TimedEvent timedEvent);
    bool IsPrepared();
}
