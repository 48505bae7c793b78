/*
 * Coordinates one melee attack across several component groups. Prepare turns the character toward
 * the player and advances the attack windows, and VisualPrepare forwards the beat cue. Perform
 * notifies the lifecycle and attack components before the AttackHit resolves damage, and then the
 * hit components react to each target hit. Interrupt stops the components, and InterruptAtEvent
 * also cancels the optional attack indicator for the given event.
 */
using UnityEngine;

public class MeleeAttackLogic : MonoBehaviour
{
    [SerializeField] private CharacterMovement characterMovement;
    [SerializeField] protected EnemySequencesSystem.AttackLifeCycleComponents attackLifeCycleComponents;
    [SerializeField] protected EnemySequencesSystem.EnemyAttackComponents enemyAttackComponents;
    [SerializeField] protected EnemySequencesSystem.AttackHitComponents attackHitComponents;
    [SerializeField] private AttackIndicatorComponent attackIndicatorComponent;
    [SerializeField] private AttackHit attackHit;

    public AttackType AttackType => attackHit.AttackType;

    public AttackHit.Result Perform(Entity[] targets, TimedEvent timedEvent, AttackResponse attackResponse, double time, bool dealDamage = true, bool allowBalanceDecrease = true, bool useHitFX = true)
    {
        attackLifeCycleComponents.OnPerform(targets);
        enemyAttackComponents.OnPerform(targets);
        // The response window closes before the hit is resolved, using the same event, response
        // and time.
        enemyAttackComponents.OnNextWindowClose(timedEvent, attackResponse, time);

        var attackResult = attackHit.PerformAttack(targets, timedEvent, attackResponse, dealDamage, allowBalanceDecrease, useHitFX);
        attackHitComponents.OnHitResult(attackResult.TargetHits, useHitFX);

        return attackResult;
    }

    public void Prepare(TimedEvent timedEvent)
    {
        // Needs the GameplayManager singleton to have a combat manager with a player; the window
        // close is signalled before preparation begins.
        characterMovement.Face(Singleton<GameplayManager>.GetInstance().CombatManager.Player.transform);
        enemyAttackComponents.OnWindowClose(timedEvent);
        enemyAttackComponents.OnPrepare(timedEvent);
    }

    public void VisualPrepare(TimedEvent timedEvent)
    {
        enemyAttackComponents.OnBeat(timedEvent);
    }

    public void Interrupt()
    {
        attackLifeCycleComponents.OnInterrupt();
        enemyAttackComponents.OnInterrupt();
    }

    public void InterruptAtEvent(TimedEvent timedEvent)
    {
        attackLifeCycleComponents.OnInterrupt();
        enemyAttackComponents.OnInterrupt();

        if (attackIndicatorComponent != null)
        {
            attackIndicatorComponent.InterruptAtEvent(timedEvent);
        }
    }

    public bool IsResponseCorrect(AttackResponse attackResponse)
    {
        return attackHit.IsResponseCorrect(attackResponse);
    }


}
