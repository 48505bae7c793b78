/*
 * Closes DoubleAttackLogic over its nested AttackParams, which holds a Vector2 direction and a
 * double time, and over EnemyShootAttack.AttackResult.
 */
using UnityEngine;

public class ShootDoubleAttackLogic : DoubleAttackLogic<ShootDoubleAttackLogic.AttackParams, EnemyShootAttack.AttackResult>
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
