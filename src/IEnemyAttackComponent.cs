/*
 * Adds enemy timing hooks; implementers must supply Prepare, while the window, beat and
 * next-window callbacks default to no-ops.
 */
using UnityEngine;

public interface IEnemyAttackComponent : IAttackLifeCycleComponent
{
    public void Prepare(TimedEvent timedEvent);
    public void OnWindowClose(TimedEvent timedEvent) { }
    public void OnBeat(TimedEvent timedEvent) { }

    public void OnNextWindowClose(TimedEvent timedEvent, AttackResponse attackResponse, double time) { }
}
