/*
 * Pushes a capsule position out of the first collider it overlaps, using the capsule overlap query
 * and Physics.ComputePenetration. The separation is lengthened by bias. Only one overlap is
 * resolved per call, so a second collider can still overlap afterwards.
 */
using MibeNo.Utility;
using UnityEngine;

namespace MibeNo.MovementSystems
{
    public class OverlapResolver
    {
        private readonly CapsuleCollider capsuleCollider;
        private readonly LayerMask collisionLayer;
        private readonly float bias;

        public OverlapResolver(CapsuleCollider capsuleCollider, LayerMask collisionLayer, float bias)
        {
            this.capsuleCollider = capsuleCollider;
            this.collisionLayer = collisionLayer;
            this.bias = bias;
        }

        public Vector3 Resolve(Vector3 position)
        {
            CapsuleDimensions localDimensions = Utility.PhysicsUtils.GetLocalDimensions(capsuleCollider);
            CapsuleDimensions capsuleDimensions = new CapsuleDimensions(position + localDimensions.Point1, position + localDimensions.Point2, localDimensions.Radius);
            Collider[] overlaps = Utility.PhysicsUtils.CapsuleDimensionsOverlap(capsuleDimensions, collisionLayer, QueryTriggerInteraction.Ignore);
            if (overlaps.Length > 0)
            {
                // Only the first collider returned by the overlap query is resolved.
                Collider overlap = overlaps[0];
                // The penetration test uses the position argument with the collider's live
                // rotation, matching the overlap query.
                if (Physics.ComputePenetration(
                    capsuleCollider, position, capsuleCollider.transform.rotation,
                    overlap, overlap.transform.position, overlap.transform.rotation,
                    out Vector3 direction, out float distance))
                {
                    // Example: a penetration distance of 0.1 with bias 0.02 moves the position
                    // 0.12 along the returned direction.
                    return position + direction * (distance + bias);
                }
            }
            // Returned unchanged when nothing overlaps or when ComputePenetration finds no
            // separation.
            return position;
        }
    }
}
