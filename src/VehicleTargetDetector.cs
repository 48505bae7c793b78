/*
 * Sweeps the enemy and player detection colliders along a motion vector, each filtered by its own
 * layer mask, and returns the Entity components found on the rigidbodies that were hit.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using MibeNo.Utility;

public class VehicleTargetDetector : MonoBehaviour
{
    [SerializeField] private Collider playerDetectionCollider;
    [SerializeField] private Collider enemiesDetectionCollider;
    [SerializeField] private LayerMask playerLayer;
    [SerializeField] private LayerMask enemiesLayer;

    public IReadOnlyList<Entity> GetMotionHits(Vector3 motion)
    {
        // Hits are deduplicated by rigidbody before the Entity lookup, so a body struck by both
        // casts or by several colliders appears once. Hits without a rigidbody, or whose rigidbody
        // has no Entity, are dropped.
        return enemiesDetectionCollider.CastAll(motion.normalized, motion.magnitude, enemiesLayer)
            .Concat(playerDetectionCollider.CastAll(motion.normalized, motion.magnitude, playerLayer))
            .Select(x => x.rigidbody)
            .Distinct()
            .Where(x => x != null)
            .Select(x => x.GetComponent<Entity>())
            .Where(x => x != null)
            .ToArray();
    }
}
