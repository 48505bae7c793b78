/*
 * Sweep dash attack that takes part in event interrupts with an empty handler, so interrupting it
 * at an event has no effect.
 */
using EnemySequencesSystem;

public class SweepAttackAction : SimpleEnemyDashAttackAction, IInterruptableAttack
{
    public void InterruptAtEvent(TimedEvent timedEvent)
    {
    }
}
