using System;

/// <summary>
/// Shoot power attack that runs a caller hook just before the shot.
/// </summary>
public class ShootPowerAttackAction : PowerAttackAction<PlayerShootAttack, PlayerShootAttack.AttackResult>
{
    public PlayerShootAttack.AttackResult Perform(UnityEngine.Vector2 direction, TimedEvent timedEvent,
        Action onBeforeExecute, Action onFinished,
        bool dealDamage = true, TimedEvent endTimedEvent = null, bool ignoreFlowCost = false)
    {
        return PerformAsPowerAttackAction(() =>
        {
            // The hook runs inside the performed action, so it is skipped if the action cannot
            // start.
            onBeforeExecute?.Invoke();
            return Attack.Perform(direction, timedEvent, onFinished, dealDamage, endTimedEvent);
        }, ignoreFlowCost);
    }

    protected override bool ShouldSpendFlow(PlayerShootAttack.AttackResult result)
    {
        return result != null && result.TargetHits.Count > 0;
    }
}
