/*
 * A heavy attack that uses the hit's balance damage against bosses.
 */
using UnityEngine;

public class PlayerHeavyAttackHit : PlayerAttackBase
{
    protected override AttackType AttackType => AttackType.Heavy;
    
    protected override int BossBalanceDamage => attackHit.BalanceDamage;
}
