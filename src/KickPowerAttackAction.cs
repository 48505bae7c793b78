/*
 * Runs the kick attack through the flow-checked power attack path, passing null and true as the
 * kick's last two arguments. A result with at least one target hit counts as one that should spend
 * flow.
 */
using System;

public class KickPowerAttackAction : PowerAttackAction<PlayerKickAttack, AttackResult>
{
    public AttackResult Perform(UnityEngine.Vector2 direction, Action onFinished, bool dealDamage = true,
        TimedEvent endTimedEvent = null, bool ignoreFlowCost = false, float knockbackRangeMutliplier = 1)
    {
        return PerformAsPowerAttackAction(
            () => Attack.Perform(direction, onFinished, dealDamage, endTimedEvent, knockbackRangeMutliplier, null,
                true), ignoreFlowCost);
    }

    protected override bool ShouldSpendFlow(AttackResult result)
    {
        return result != null && result.TargetHits.Count > 0;
    }
}
