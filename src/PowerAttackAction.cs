/*
 * Plain directional power attack: the protected helper runs it through the flow-checked path, and
 * a result with at least one target hit counts as spending flow.
 */
using System;

public class PowerAttackAction : PowerAttackAction<IDirectionalAttack, AttackResult>
{
    protected AttackResult GetAttackResult(UnityEngine.Vector2 direction, TimedEvent timedEvent, Action onFinished)
    {
        return PerformAsPowerAttackAction(() => Attack.Perform(direction, timedEvent, onFinished));
    }

    protected override bool ShouldSpendFlow(AttackResult result)
    {
        return result != null && result.TargetHits.Count > 0;
    }
}
