/*
 * Picks one collider for an attack aimed in a top-down direction. An overlap with the detection
 * capsule's dimensions at a position gathers candidates. It keeps those inside a cone, or inside a
 * close frontal zone when enabled, that pass the caller's filter, and sorts them by a priority
 * score. It returns the first candidate whose path isn't blocked. Blocking is checked with
 * CharacterMovement.IsClearPath when it is present, else by casting the user collider against the
 * ground layer. The result is null when no candidate qualifies.
 */
using System;
using System.Linq;
using MibeNo.Dialogues;
using MibeNo.MovementSystems;
using MibeNo.Utility;
using UnityEngine;

public class ReachableTargetDetectionLogic
{

    private Collider UserCollider { get; }
    private CapsuleCollider TargetDetectionCollider { get; }
    private LayerMask TargetsLayer { get; }
    private LayerMask GroundLayer { get; }
    private CharacterDirection CharacterDirection { get; }
    private CharacterMovementNew CharacterMovement { get; }
    private Transform User { get; }
    /// <summary>
    /// The capsule radius serves as the cast length and as the distance scale in the priority
    /// score.
    /// </summary>
    public float MaxDistance => TargetDetectionCollider.radius;
    private float DetectionAngle { get; }
    private float HalfDetectionAngle => DetectionAngle / 2;
    /// <summary>
    /// Moves the cone's apex back against the attack direction by this distance, which widens the
    /// cone near the user.
    /// </summary>
    private float DetectionConeOffset { get; }
    private bool DetectCloseProximity { get; }
    private float TargetHeightOffset { get; }

    public ReachableTargetDetectionLogic(Collider userCollider, CapsuleCollider targetDetectionCollider, LayerMask targetsLayer, LayerMask groundLayer, CharacterDirection characterDirection, CharacterMovementNew characterMovement, Transform user, float detectionAngle, float detectionConeOffset, bool detectCloseProximity, float targetHeightOffset)
    {
        UserCollider = userCollider;
        TargetDetectionCollider = targetDetectionCollider;
        TargetsLayer = targetsLayer;
        GroundLayer = groundLayer;
        CharacterDirection = characterDirection;
        CharacterMovement = characterMovement;
        User = user;
        DetectionAngle = detectionAngle;
        DetectionConeOffset = detectionConeOffset;
        DetectCloseProximity = detectCloseProximity;
        TargetHeightOffset = targetHeightOffset;
    }

    public Collider Detect(Vector2 attackDirection)
    {
        return Detect(attackDirection, _ => true);
    }

    public Collider Detect(Vector2 attackDirection, Func<Collider, bool> isValidTarget)
    {
        return Detect(attackDirection, isValidTarget, QueryTriggerInteraction.Ignore, null);
    }

    public Collider DetectAt(Vector3 customPosition, Vector2 attackDirection, Func<Collider, bool> isValidTarget, QueryTriggerInteraction queryTriggerInteraction, Func<RaycastHit, bool> ignoreHit, Func<GameObject, Vector2, float> calculateTargetPriority)
    {
        // By default no hit is ignored.
        ignoreHit ??= _ => false;

        // The list is sorted by descending priority, so the first candidate that passes the path
        // check is the best reachable one.
        var potentialTargets = PhysicsUtils.CapsuleDimensionsOverlap(
                PhysicsUtils.GetDimensionsAt(TargetDetectionCollider, customPosition),
                TargetsLayer,
                queryTriggerInteraction
            )
            .ToList()
            .Where(x => InDetectionArea(customPosition, x.gameObject, attackDirection) && isValidTarget(x))
            .ToList()
            .OrderByDescending(x => calculateTargetPriority(x.gameObject, attackDirection))
            .ToList();

        Collider bestPotentialTarget = null;
        foreach (var potentialTarget in potentialTargets)
        {
            var targetPosition = SpaceUtils.OnlyXZ(potentialTarget.transform.position + Vector3.up * TargetHeightOffset - customPosition);

            if (CharacterMovement != null)
            {
                // A blocking hit counts only if it lies nearer than the target's near edge. For a
                // target 3 away with extents magnitude 0.5, a hit at 2.4 skips it, while a hit at
                // 2.6 accepts it.
                if (!CharacterMovement.IsClearPath(targetPosition, MaxDistance, out var raycastDistance))
                    if (raycastDistance <= targetPosition.magnitude - potentialTarget.bounds.extents.magnitude) continue;
            }
            else
            {
                // Takes the nearest hit not ignored; a hit on the target itself counts as
                // reachable.
                var reachableTarget = PhysicsUtils.CastAll(UserCollider, targetPosition, MaxDistance, GroundLayer)
                    .OrderBy(x => x.distance)
                    .FirstOrDefault(x => !ignoreHit(x));

                // A default hit has a null transform, so nothing hit means the target is
                // reachable.
                if (reachableTarget.transform != null)
                    if (reachableTarget.transform != potentialTarget.transform)
                    {
                        var raycastDistance = reachableTarget.distance;
                        if (raycastDistance <= targetPosition.magnitude - potentialTarget.bounds.extents.magnitude) continue;
                    }
            }

            bestPotentialTarget = potentialTarget;
            break;
        }

        return bestPotentialTarget;
    }
    
    public Collider Detect(Vector2 attackDirection, Func<Collider, bool> isValidTarget, QueryTriggerInteraction queryTriggerInteraction, Func<RaycastHit, bool> ignoreHit)
    {
        return DetectAt(TargetDetectionCollider.transform.position, attackDirection, isValidTarget, queryTriggerInteraction, ignoreHit, CalculateTargetPriority);
    }

    public float CalculateTargetPriority(GameObject target, Vector2 aimDirection)
    {
        // Measures from the User transform rather than from the detection collider position that
        // Detect queries from.
        return CalculateTargetPriority(User.transform.position, target, aimDirection);
    }
    
    /// <summary>
    /// Angle 0 scores 1 and angle 180 scores 0, plus a distance bonus from 0.2 at the source to 0
    /// at MaxDistance or beyond. At 45 degrees and half of MaxDistance: 0.75 + 0.5 × 0.2 = 0.85.
    /// </summary>
    public float CalculateTargetPriority(Vector3 sourcePosition, GameObject target, Vector2 aimDirection)
    {
        var targetVector = SpaceUtils.OnlyXZ(target.transform.position - sourcePosition);

        var angle = AngleFromDirection(sourcePosition, target, aimDirection);
        var directionDotRatio = 1 - angle / 180;

        var coneCenterDistanceRatio = targetVector.magnitude / MaxDistance;
        var coneCenterDistanceScore = 1 - Mathf.Clamp01(coneCenterDistanceRatio);

        return directionDotRatio + coneCenterDistanceScore * 0.2f;
    }

    public bool InDetectionArea(Vector3 sourcePosition, GameObject target, Vector2 attackDirection)
    {
        // && binds tighter than ||, so the proximity zone counts only when DetectCloseProximity is
        // set.
        return InCone(sourcePosition, target, attackDirection) || DetectCloseProximity && InFrontProximity(sourcePosition, target, attackDirection);
    }

    private float AngleFromDirection(Vector3 sourcePosition, GameObject target, Vector2 attackDirection)
    {
        // The angle is taken from the apex, pulled back from the source along the reversed attack
        // direction.
        var targetVector = SpaceUtils.OnlyXZ(target.transform.position - (sourcePosition - SpaceUtils.TopDown2DTo3D(attackDirection) * DetectionConeOffset));
        return Vector3.Angle(SpaceUtils.TopDown2DTo3D(attackDirection), targetVector);
    }
    
    private bool InCone(Vector3 sourcePosition, GameObject target, Vector2 attackDirection)
    {
        // Above 180 degrees the front check is dropped, so targets behind can count. Otherwise a
        // target must be in front of the source itself, and within half the angle, for example 45
        // degrees for a 90-degree cone.
        return (DetectionAngle > 180 || InFrontOfUser(sourcePosition, target, attackDirection)) && AngleFromDirection(sourcePosition, target, attackDirection) <= HalfDetectionAngle;
    }

    private bool InFrontProximity(Vector3 sourcePosition, GameObject target, Vector2 attackDirection)
    {
        // A fixed 0.75 units of full 3D distance, including height.
        return Vector3.Distance(target.transform.position, sourcePosition) <= .75f && InFrontOfUser(sourcePosition, target, attackDirection);
    }
    
    private bool InFrontOfUser(Vector3 sourcePosition, GameObject target, Vector2 attackDirection)
    {
        var targetVector = target.transform.position - sourcePosition;
        // The check is strict, so a target exactly side-on is not in front.
        return Vector3.Dot(SpaceUtils.TopDown2DTo3D(attackDirection), targetVector) > 0;
    }
}
