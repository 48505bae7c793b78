/*
 * Knocks each kicked target back, toward an environment hazard when one lies beyond it. For each
 * hit entity with an IKnockbackable, it sizes the hazard detector to the kick range and searches
 * from the target along the user-to-target direction for hazards farther from the user than the
 * target. If a hazard is found, it is notified at once and the target is pushed onto it, arriving
 * after 0.1 s. Otherwise the enemy's movement simulates a straight push, and the target is moved
 * to that destination. The result reports whether any hazard said the hit will kill. The range and
 * hazard-damage bonuses persist until set again.
 */
using System.Collections.Generic;
using MibeNo.Utility;
using MibeNo.MovementSystems;
using UnityEngine;

public class KickKnockback : MonoBehaviour, IAttackHitResult
{
    // COMPONENTS //

    [SerializeField]
    private GameObject user;
    [SerializeField]
    private CharacterDirection characterDirection;
    [SerializeField]
    private ReachableTargetDetection hazardsDetection;
    [SerializeField]
    private LayerMask wallsLayer;

    // MECHANICS PARAMS //

    [SerializeField]
    private float maxRange = 5f;
    /// <summary>
    /// Weight of the attack direction in the knockback. At 0 it follows the user-to-target line
    /// only, at 1 the attack direction only, and at 0.5 an even blend.
    /// </summary>
    [Range(0f, 1f)]
    [SerializeField]
    private float characterDirectionContribution = 0.5f;

    private float extraRangeMultiplier;
    private int extraHazardDamage;

    // PUBLIC METHODS //

    public void SetExtraRangeMultiplier(float extraRangeMultiplier) => this.extraRangeMultiplier = extraRangeMultiplier;
    public void SetExtraHazardDamage(int extraHazardDamage) => this.extraHazardDamage = extraHazardDamage;

    /// <summary>
    /// The interface path uses the user's current facing as the attack direction and discards the
    /// knockback result.
    /// </summary>
    public void OnHitResult(IReadOnlyList<TargetHit> hitTargets, bool useHitFX)
        => OnHitResult(transform.forward.TopDown3DTo2D(), hitTargets);
    public KnockbackResult OnHitResult(Vector2 attackDirection, IReadOnlyList<TargetHit> hitTargets, float knockbackRangeMultiplier = 1)
    {
        bool willKillTarget = false;

        foreach (TargetHit hitTarget in hitTargets)
        {
            Entity kickTarget = hitTarget.Entity;
            Vector3 toTarget = (kickTarget.transform.position - user.transform.position).OnlyXZ();
            Vector3 hitDirection = toTarget.normalized;

            IKnockbackable knockbackable = kickTarget.GetComponent<IKnockbackable>();
            if (knockbackable == null)
            {
                continue;
            }

            // Example: maxRange 5 with extraRangeMultiplier 0.5 gives 7.5, which sizes both the
            // hazard search and the straight push.
            float distance = maxRange * (1 + extraRangeMultiplier);
            float distanceToCheck = distance;
            kickTarget.GetComponent<Collider>();

            // The shared detector radius is rewritten for each target and keeps the last value
            // afterwards.
            hazardsDetection.TargetDetectionCollider.radius = distanceToCheck;
            Vector3 knockbackDirection = (attackDirection.TopDown2DTo3D() * characterDirectionContribution + hitDirection * (1 - characterDirectionContribution)).OnlyXZ().normalized;
            // Colliders tagged HazardDetectionArea resolve their hazard from a parent, others from
            // themselves. A hazard counts only if it is farther from the user than the target.
            // Ranking passes the attack direction to the detector's priority function.
            Collider hazardCollider = hazardsDetection.DetectAt(kickTarget.transform.position, hitDirection.TopDown3DTo2D().normalized, collider =>
            {
                IEnvironmentHazard colliderHazard = collider.CompareTag("HazardDetectionArea") ? collider.GetComponentInParent<IEnvironmentHazard>() : collider.GetComponent<IEnvironmentHazard>();
                return colliderHazard != null &&
                       toTarget.magnitude < (colliderHazard.GameObject.transform.position - user.transform.position).magnitude;
            }, QueryTriggerInteraction.Collide, calculateTargetPriority: (x, _) => CalculateHazardPriority(kickTarget.transform.position, x, attackDirection));
            IEnvironmentHazard hazard = hazardCollider != null ? hazardCollider.GetComponentInParent<IEnvironmentHazard>() : null;

            if (hazard == null)
            {
                // Push force is half the range, 3.75 for a 7.5 range. The target must carry an
                // EnemyController for the simulation.
                float pushForce = distance * 0.5f;
                CharacterMovementNew.StraightMotionResult simulationResult = kickTarget.GetComponent<EnemyController>()
                                                                  .CharacterMovement.SimulateStraightMotion(knockbackDirection, pushForce);
                knockbackable.KnockbackToDestination(simulationResult.Destination, 0.1f, null);
            }
            else
            {
                Vector3 toHazard = hazardCollider.transform.position - kickTarget.transform.position;
                float pushDuration = 0.1f;
                Vector2 movementDirection = toHazard.TopDown3DTo2D().normalized;

                // The hazard is told at the start of the push, before arrival, and one kill
                // prediction is enough to set the result.
                if (hazard.OnStart(kickTarget, movementDirection, extraHazardDamage).WillKillEntity)
                {
                    willKillTarget = true;
                }

                knockbackable.KnockbackToDestination(hazardCollider.transform.position, pushDuration, () =>
                {
                    // Arrival effects are skipped if the target's health reached zero during the
                    // push.
                    if (kickTarget.CurrentHealth > 0)
                    {
                        hazard.OnTargetArrive(kickTarget, movementDirection, extraHazardDamage);
                    }
                });
            }

            // Runs each iteration, so with several targets the user ends up facing the last
            // processed target's knockback direction.
            characterDirection.FaceDirection(knockbackDirection);
        }

        return new KnockbackResult(willKillTarget);
    }

    private float CalculateHazardPriority(Vector3 kickTargetPos, GameObject hazard, Vector2 direction)
        => hazardsDetection.CalculateTargetPriority(kickTargetPos, hazard, direction);

    // OTHER //

    public class KnockbackResult
    {
        public bool WillKillTarget { get; }
        public KnockbackResult(bool willKillTarget)
        {
            WillKillTarget = willKillTarget;
        }
    }
}
