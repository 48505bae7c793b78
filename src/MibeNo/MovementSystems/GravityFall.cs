/*
 * Adjusts a velocity for gravity. When grounded, the vertical part is zeroed, including any upward
 * speed; when airborne, one fixed step's worth of gravity is added per call.
 */
using UnityEngine;

namespace MibeNo.MovementSystems
{
    public class GravityFall
    {
        private readonly GroundCheck groundCheck;
        private readonly float gravityForce;

        public GravityFall(GroundCheck groundCheck, float gravityForce)
        {
            this.groundCheck = groundCheck;
            this.gravityForce = gravityForce;
        }

        public Vector3 AdjustVelocity(Vector3 currentPosition, Vector3 currentVelocity)
        {
            Vector3 velocity = currentVelocity;

            if (groundCheck.Check(currentPosition).Touching)
            {
                velocity.y = 0;
            }
            else
            {
                // Example: gravityForce 9.81 with a 0.02 s fixed step lowers y by about 0.196 on
                // each call.
                velocity += Vector3.down * Time.fixedDeltaTime * gravityForce;
            }

            return velocity;
        }
    }
}
