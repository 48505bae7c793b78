/*
 * Pushes each hit target away from the user on the XZ plane and pushes the user back, skipping
 * targets that are mid-dash or at zero health.
 */
using System.Collections.Generic;
using MibeNo.Utility;
using UnityEngine;

public class AttackKnockbackComponent : MonoBehaviour, IAttackHitResult
{
    [SerializeField]
    private GameObject user;

    [SerializeField]
    private float userKnockback = 0.5f;

    [SerializeField]
    private float targetKnockback = 0.5f;

    [SerializeField]
    private float knockbackRange = 1f;

    public void OnHitResult(IReadOnlyList<TargetHit> targetHits, bool useHitFX)
    {
        foreach (TargetHit target in targetHits)
        {
            Entity targetEntity = target.Entity;
            PlayerDash dash = targetEntity.GetComponentInChildren<PlayerDash>();
            if (dash != null && dash.InProgress)
            {
                continue;
            }
            if (targetEntity.CurrentHealth <= 0)
            {
                continue;
            }
            Vector3 knockDirection = (targetEntity.transform.position - user.transform.position).OnlyXZ().normalized;
            IKnockbackable knockEntity = targetEntity.GetComponent<IKnockbackable>();
            // A strength at or below 0.01 counts as switched off.
            if (knockEntity != null && targetKnockback > 0.01f)
            {
                float distance = (targetEntity.transform.position - user.transform.position).OnlyXZ().magnitude;
                // Strength falls linearly with XZ distance: with a range of 1 and a target 0.25
                // away, the factor is 0.75, and at or beyond the range Lerp clamps it to 0.
                Vector3 targetKnockback = knockDirection * this.targetKnockback * Mathf.Lerp(0f, 1f, (knockbackRange - distance) / knockbackRange);
                // A correct response cuts the target's knockback to a quarter.
                knockEntity.Knockback(target.CorrectResponse ? targetKnockback * 0.25f : targetKnockback);
            }

            // The user's recoil is applied once per hit target, so several targets push the user
            // several times.
            IKnockbackable userKnockbackEntity = user.GetComponent<IKnockbackable>();
            if (userKnockbackEntity != null && userKnockback > 0.01f)
            {
                userKnockbackEntity.Knockback(-knockDirection * userKnockback);
            }
        }
    }
}
