/*
 * Specializes the generic double-attack logic for light attacks, whose parameters are a fixed
 * direction and time and whose result is an AttackHit.Result.
 */
using UnityEngine;

public class LightDoubleAttackLogic : DoubleAttackLogic<LightDoubleAttackLogic.AttackParams, AttackHit.Result>
{
    public class AttackParams
    {
        public Vector2 Direction { get; }
        public double Time { get; }

        public AttackParams(Vector2 direction, double time)
        {
            Direction = direction;
            Time = time;
        }
    }
}
