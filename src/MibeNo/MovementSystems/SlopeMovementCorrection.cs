/*
 * Tilts a motion onto the ground surface found at the current position, keeping its length, when
 * that surface is close enough to level.
 */
using UnityEngine;

namespace MibeNo.MovementSystems
{
    public class SlopeMovementCorrection
    {
        private readonly GroundCheck groundCheck;

        public SlopeMovementCorrection(GroundCheck groundCheck)
        {
            this.groundCheck = groundCheck;
        }

        public Vector3 CorrectMotion(Vector3 currentPosition, Vector3 motion)
        {
            GroundCheck.CheckResult groundCheckResult = groundCheck.Check(currentPosition);
            // The 0.75 limit on the dot product lets surfaces up to about 41 degrees from
            // horizontal be followed; steeper surfaces leave the motion as it is. Example: a
            // horizontal motion of length 2 on a 30-degree slope becomes a length-2 vector along
            // the slope.
            if (Mathf.Abs(Vector3.Dot(Vector3.up, groundCheckResult.SurfaceNormal)) >= 0.75f)
            {
                return Vector3.ProjectOnPlane(motion, groundCheckResult.SurfaceNormal).normalized * motion.magnitude;
            }
            return motion;
        }
    }
}
