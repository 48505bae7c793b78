/*
 * Knocks hit targets away from the user with a strength that grows as the target's balance drops.
 * Targets that are mid-dash, or that lack knockback or balance, are skipped.
 */
using System.Collections.Generic;
using MibeNo.Utility;
using UnityEngine;

public class BalanceBasedKnockback : MonoBehaviour, IAttackHitResult
{
    [SerializeField]
    private GameObject user;

    [SerializeField]
    private float minPower = 2f;

    [SerializeField]
    private float maxPower = 7f;

    public void OnHitResult(IReadOnlyList<TargetHit> hitTargets, bool useHitFX)
    {
        foreach (TargetHit target in hitTargets)
        {
            Entity targetEntity = target.Entity;
            PlayerDash dash = targetEntity.GetComponentInChildren<PlayerDash>();
            if (dash != null && dash.InProgress)
            {
                continue;
            }
            Vector3 knockDirection = (targetEntity.transform.position - user.transform.position).OnlyXZ().normalized;
            IKnockbackable knockEntity = targetEntity.GetComponent<IKnockbackable>();
            Balance targetBalance = targetEntity.GetComponent<Balance>();
            if (knockEntity != null && targetBalance != null)
            {
                // With a min of 2, a max of 7 and a balance of 25 out of 100, t is 0.75 and the
                // power is 5.75; full balance gives 2 and empty balance gives 7.
                float power = Mathf.Lerp(minPower, maxPower, 1f - targetBalance.CurrentValue / (float)targetBalance.MaxValue);
                knockEntity.Knockback(knockDirection * power);
            }
        }
    }
}
