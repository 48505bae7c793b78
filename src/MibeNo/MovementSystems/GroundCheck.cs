/*
 * Tests for ground under a position by sweeping a copy of a capsule collider's shape downward by a
 * set depth against a layer mask, ignoring triggers. The capsule is placed from the given position
 * rather than from the collider's own, so predicted positions can be tested.
 */
using MibeNo.Utility;
using UnityEngine;

namespace MibeNo.MovementSystems
{
    public class GroundCheck
    {
        private readonly CapsuleCollider checkCollider;
        private readonly float depth;
        private readonly LayerMask groundLayer;

        public GroundCheck(CapsuleCollider checkCollider, float depth, LayerMask groundLayer)
        {
            this.checkCollider = checkCollider;
            this.depth = depth;
            this.groundLayer = groundLayer;
        }

        public CheckResult Check(Vector3 currentPosition)
        {
            var capsuleDimensions = PhysicsUtils.GetLocalDimensions(checkCollider);

            // The collider's local end points serve as offsets from currentPosition.
            bool touching = PhysicsUtils.CapsuleDimensionsCast(new CapsuleDimensions(currentPosition + capsuleDimensions.Point1, currentPosition + capsuleDimensions.Point2, capsuleDimensions.Radius), Vector3.down, out var raycastHit, depth, groundLayer, QueryTriggerInteraction.Ignore);

            // The normal comes from the hit, so it is meaningful only when touching is true.
            return new CheckResult(touching, raycastHit.normal);
        }

        public class CheckResult
        {
            public bool Touching { get; }
            public Vector3 SurfaceNormal { get; }

            public CheckResult(bool touching, Vector3 surfaceNormal)
            {
                Touching = touching;
                SurfaceNormal = surfaceNormal;
            }
        }
    }
}
