/*
 * Starts the rifle down-to-aim animation when a rifle-shoot attack is prepared; other attacks do
 * nothing.
 */
using UnityEngine;

public class EnemyAttackAnimation : AttackAnimationComponent, IEnemyAttackComponent, IAttackLifeCycleComponent
{
    public void Prepare(TimedEvent timedEvent)
    {
        if (attackType == Attack.RifleShoot)
        {
            characterAnimations.RifleDownToAim.Play();
        }
    }
}
