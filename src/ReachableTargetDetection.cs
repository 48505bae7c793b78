/*
 * Holds the serialized settings for finding a target the character can reach in a given direction,
 * and passes every query to a fresh ReachableTargetDetectionLogic built from them. Because the
 * logic object is rebuilt on each call, a collider swapped in through SetTravellerCollider takes
 * effect on the next query. While the object is selected in the editor it draws the edges of the
 * detection cone.
 */
using System;
using MibeNo.MovementSystems;
using UnityEngine;

public class ReachableTargetDetection : MonoBehaviour
{
    [field: SerializeField] private float DetectionAngle { get; set; } = 30f;
    [field: SerializeField] public CapsuleCollider TargetDetectionCollider { get; private set; }
    [field: SerializeField] private CharacterDirection CharacterDirection { get; set; }
    [field: SerializeField] private CharacterMovementNew CharacterMovement { get; set; }
    [field: SerializeField] public Collider UserCollider { get; set; }
    [field: SerializeField] private Transform User { get; set; }
    [field: SerializeField] public LayerMask TargetsLayer { get; private set; }
    [field: SerializeField] public LayerMask GroundLayer { get; private set; }
    [field: SerializeField] private float DetectionConeOffset { get; set; }
    [field: SerializeField] private bool DetectCloseProximity { get; set; } = true;
    [field: SerializeField] private float TargetHeightOffset { get; set; }

    /// <summary>
    /// Built anew on every read, so it follows current settings at the cost of creating a logic
    /// object each time.
    /// </summary>
    public float MaxDistance => CreateLogic().MaxDistance;

    void OnDrawGizmosSelected()
    {
        if (User == null) {
            return;
        }

        // Drawing in the user's local space puts the cone origin DetectionConeOffset behind the
        // user; each edge is turned half the angle and drawn eight units long, e.g. angle 30 gives
        // edges at -15 and +15 degrees.
        Gizmos.matrix = User.localToWorldMatrix;

        Gizmos.color = Color.green;
        Vector3 coneOrigin = Vector3.back * DetectionConeOffset;
        Gizmos.DrawLine(coneOrigin, coneOrigin + Quaternion.Euler(0, -DetectionAngle / 2, 0) * Vector3.forward * 8);
        Gizmos.DrawLine(coneOrigin, coneOrigin + Quaternion.Euler(0, DetectionAngle / 2, 0) * Vector3.forward * 8);
    }

    void OnGUI()
    {
    }

    public Collider Detect(Vector2 attackDirection, Func<Collider, bool> isValidTarget, QueryTriggerInteraction queryTriggerInteraction, Func<RaycastHit, bool> ignoreHit = null)
    {
        // When ignoreHit is omitted, null is passed through to the logic.
        return CreateLogic().Detect(attackDirection, isValidTarget, queryTriggerInteraction, ignoreHit);
    }

    public Collider Detect(Vector2 attackDirection, Func<Collider, bool> isValidTarget)
    {
        return CreateLogic().Detect(attackDirection, isValidTarget);
    }

    public Collider DetectAt(Vector3 customPosition, Vector2 attackDirection, Func<Collider, bool> isValidTarget, QueryTriggerInteraction queryTriggerInteraction, Func<GameObject, Vector2, float> calculateTargetPriority)
    {
        // Queries from customPosition, ranks candidates with the caller's priority function and
        // ignores no hits.
        return CreateLogic().DetectAt(customPosition, attackDirection, isValidTarget, queryTriggerInteraction, ignoreHit: null, calculateTargetPriority: calculateTargetPriority);
    }


    public void SetTravellerCollider(Collider newCollider)
    {
        UserCollider = newCollider;
    }

    public float CalculateTargetPriority(Vector3 sourcePosition, GameObject target, Vector2 attackDirection)
    {
        // Scores from an explicit source position; the overload below leaves the source to the
        // logic.
        return CreateLogic().CalculateTargetPriority(sourcePosition, target, attackDirection);
    }


    public float CalculateTargetPriority(GameObject target, Vector2 attackDirection)
    {
        return CreateLogic().CalculateTargetPriority(target, attackDirection);
    }

    private ReachableTargetDetectionLogic CreateLogic()
    {
        return new ReachableTargetDetectionLogic(UserCollider, TargetDetectionCollider, TargetsLayer, GroundLayer, CharacterDirection, CharacterMovement, User, DetectionAngle, DetectionConeOffset, DetectCloseProximity, TargetHeightOffset);
    }
}
