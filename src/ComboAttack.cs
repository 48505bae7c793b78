/*
 * A combo attack over directional attacks. It builds its result by performing an attack with the
 * given direction and timed event, and wraps onFinished so that a null callback is tolerated.
 */
using System;

public class ComboAttack : ComboAttack<IDirectionalAttack, AttackResult>
{
    public override AttackResult Perform(UnityEngine.Vector2 direction, TimedEvent timedEvent, Action onFinished)
    {
        return CreateResult(attack => attack.Perform(direction, timedEvent, () => { onFinished?.Invoke(); }), -1);
    }
}
