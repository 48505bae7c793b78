/*
 * Moves a capsule along a motion vector with repeated capsule casts, sliding along surfaces it
 * hits. Each of up to steps iterations casts the remaining distance and advances to just short of
 * the hit. It then either bends the direction along the surface and shortens the rest, or, with
 * constraintSidewaysMovement, follows the surface within the vertical plane of travel. That mode
 * stops when the new direction turns more than 30 degrees from the horizontal heading. The capsule
 * is widened by bias to keep that gap from surfaces.
 */
using MibeNo.Utility;
using UnityEngine;

namespace MibeNo.MovementSystems
{
    public class MovementAlongSurface
    {
        private readonly CapsuleCollider travellerCollider;
        private readonly LayerMask groundLayer;
        /// <summary>
        /// Upper bound on cast iterations; when every step ends on a hit, whatever distance remains
        /// is dropped.
        /// </summary>
        private readonly int steps;
        private readonly float bias;

        public System.Func<bool> LogEnabled { get; set; }

        public MovementAlongSurface(CapsuleCollider travellerCollider, LayerMask groundLayer, int steps, float bias)
        {
            this.travellerCollider = travellerCollider;
            this.groundLayer = groundLayer;
            this.steps = steps;
            this.bias = bias;
        }

        public Vector3 CalculatePosition(Vector3 startPosition, Vector3 motion)
        {
            return CalculatePosition(startPosition, motion, groundLayer, out _, false, out _, out _);
        }

        public Vector3 CalculatePosition(Vector3 startPosition, Vector3 motion, LayerMask blockingLayers, out bool groundHit, bool constraintSidewaysMovement, out bool stoppedByGround, out Transform stoppingObstacle)
        {
            groundHit = false;
            stoppedByGround = false;
            stoppingObstacle = null;

            // Despite its name, this holds the distance still to cover, and it shrinks as steps
            // advance.
            float travelledDistance = motion.magnitude;
            Vector3 direction = motion.normalized;
            Vector3 originalDirection = motion.normalized;

            CapsuleDimensions localDimensions = Utility.PhysicsUtils.GetLocalDimensions(travellerCollider);

            CapsuleDimensions CalculateCapsuleDimensionsAt(Vector3 position)
            {
                return new CapsuleDimensions(position + localDimensions.Point1, position + localDimensions.Point2, localDimensions.Radius + bias);
            }

            CapsuleDimensions traveller = CalculateCapsuleDimensionsAt(startPosition);
            Vector3 currentPosition = startPosition;
            for (int i = 0; i < steps; i++)
            {
                if (Utility.PhysicsUtils.CapsuleDimensionsCast(traveller, direction, out RaycastHit hit, travelledDistance, blockingLayers, QueryTriggerInteraction.Ignore))
                {
                    if (LogEnabled?.Invoke() == true)
                    {
                        Debug.Log("Movement along surface hit: " + hit.transform.name, hit.transform);
                    }

                    // Stopping bias short of the hit keeps a gap; a hit nearer than bias gives
                    // zero advance rather than backing off.
                    float distanceTravelledInStep = Mathf.Max(0, hit.distance - bias);
                    Vector3 motionTravelledInStep = direction * distanceTravelledInStep;
                    travelledDistance -= distanceTravelledInStep;

                    currentPosition += motionTravelledInStep;

                    if (constraintSidewaysMovement)
                    {
                        // Example: heading (0,0,1) gives sideways (-1,0,0). Flat ground with
                        // normal up turns newDirection back to (0,0,1). A wall with normal
                        // (0,0,-1) gives (0,1,0), which is 90 degrees off, so movement stops
                        // there.
                        Vector3 sidewaysDirection = Vector3.Cross(direction, Vector3.up).normalized;
                        Vector3 newDirection = Vector3.Cross(hit.normal, sidewaysDirection).normalized;
                        if (Vector3.Angle(Vector3.ProjectOnPlane(originalDirection, Vector3.up), newDirection) > 30)
                        {
                            stoppedByGround = true;
                            stoppingObstacle = hit.transform;
                            break;
                        }
                        direction = newDirection;
                    }
                    else
                    {
                        // The remaining distance scales by the square root of 1 + dot(direction,
                        // normal). A head-on hit (dot -1) leaves nothing, a 45-degree hit (dot
                        // about -0.707) keeps about 54 percent, and a grazing hit (dot 0) keeps it
                        // all.
                        float shorteningRatio = Mathf.Sqrt(Mathf.Clamp01(1 + Vector3.Dot(direction, hit.normal)));
                        travelledDistance *= shorteningRatio;
                        direction = Vector3.ProjectOnPlane(direction, hit.normal).normalized;
                        groundHit = true;
                    }

                    traveller = CalculateCapsuleDimensionsAt(currentPosition);
                }
                else
                {
                    // With no hit, the whole remaining distance is covered and the loop ends
                    // early.
                    currentPosition += direction * travelledDistance;
                    break;
                }
            }

            return currentPosition;
        }
    }
}
