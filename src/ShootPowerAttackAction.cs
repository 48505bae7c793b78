using System;

/// <summary>
/// Shoot power attack that runs a caller hook just before the shot. Without doDurationCoroutine
/// the shot is over at once instead of keeping the attack in progress until the next beat.
/// </summary>
public class ShootPowerAttackAction : PowerAttackAction<PlayerShootAttack, PlayerShootAttack.AttackResult>
{
    public PlayerShootAttack.AttackResult Perform(UnityEngine.Vector2 direction, TimedEvent timedEvent,
        Action onBeforeExecute, Action onFinished = null,
        bool dealDamage = true, TimedEvent endTimedEvent = null, bool ignoreFlowCost = false,
        bool ignoreActionStatus = false, bool doDurationCoroutine = true)
    {
        return PerformAsPowerAttackAction(() =>
        {
            // The hook runs inside the performed action, so it is skipped if the action cannot
            // start.
            onBeforeExecute?.Invoke();
            var result = Attack.Perform(direction, timedEvent, onFinished, dealDamage, endTimedEvent);
            if (!doDurationCoroutine)
            {
                Attack.Cancel();
            }
            return result;
        }, ignoreFlowCost, ignoreActionStatus);
    }

    protected override bool ShouldSpendFlow(PlayerShootAttack.AttackResult result)
    {
        return result != null && result.TargetHits.Count > 0;
    }
}
