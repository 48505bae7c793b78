/*
 * Lifts a capsule onto low steps in its horizontal path. When a cast along the flattened motion
 * hits ground, the capsule is raised in substepSize increments up to stepHeight and recast at each
 * height. The first height with a clear path is added to the position, and correctionRequired is
 * set.
 */
using MibeNo.Utility;
using UnityEngine;

namespace MibeNo.MovementSystems
{
    public class StepCorrection
    {
        private readonly CapsuleCollider travellerCollider;
        private readonly float stepHeight;
        private readonly float stepAnticipation;
        private readonly float substepSize;
        private readonly LayerMask groundLayer;

        public StepCorrection(CapsuleCollider travellerCollider, float stepHeight, float stepAnticipation, float substepSize, LayerMask groundLayer)
        {
            this.travellerCollider = travellerCollider;
            this.stepHeight = stepHeight;
            this.stepAnticipation = stepAnticipation;
            this.substepSize = substepSize;
            this.groundLayer = groundLayer;
        }

        public Vector3 CorrectPosition(Vector3 currentPosition, Vector3 motion, out bool correctionRequired)
        {
            correctionRequired = false;

            // Only the horizontal part of the motion is checked; purely vertical motion returns at
            // once.
            motion = Utility.SpaceUtils.OnlyXZ(motion, 0);
            if (motion == Vector3.zero)
            {
                return currentPosition;
            }

            CapsuleDimensions localDimensions = Utility.PhysicsUtils.GetLocalDimensions(travellerCollider);
            CapsuleDimensions traveller = new CapsuleDimensions(currentPosition + localDimensions.Point1, currentPosition + localDimensions.Point2, localDimensions.Radius);

            // The cast reaches at least stepAnticipation ahead, so steps are found before the
            // capsule touches them; with nothing in the way, no correction is made.
            if (!Utility.PhysicsUtils.CapsuleDimensionsCast(traveller, motion, out _, Mathf.Max(motion.magnitude, stepAnticipation), groundLayer, QueryTriggerInteraction.Ignore))
            {
                return currentPosition;
            }

            float stepCheckHeight = 0;
            // substepSize must be positive for the height to advance. Example: stepHeight 0.3 with
            // substepSize 0.2 tests 0.2 and then 0.3, since the last increment is clamped to
            // stepHeight.
            while (stepCheckHeight < stepHeight)
            {
                stepCheckHeight += substepSize;
                stepCheckHeight = Mathf.Min(stepCheckHeight, stepHeight);
                CapsuleDimensions stepTraveller = new CapsuleDimensions(traveller.Point1 + Vector3.up * stepCheckHeight, traveller.Point2 + Vector3.up * stepCheckHeight, localDimensions.Radius);
                // Lifted casts reach 0.5 further than the first cast, so a step counts as
                // climbable only with clear space beyond it.
                if (!Utility.PhysicsUtils.CapsuleDimensionsCast(stepTraveller, motion, out _, Mathf.Max(motion.magnitude, stepAnticipation) + 0.5f, groundLayer, QueryTriggerInteraction.Ignore))
                {
                    correctionRequired = true;
                    return currentPosition + Vector3.up * stepCheckHeight;
                }
            }

            // Blocked at every height up to stepHeight, so the obstacle is treated as too tall and
            // the position is left unchanged.
            return currentPosition;
        }
    }
}
