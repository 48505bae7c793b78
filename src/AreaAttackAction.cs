/*
 * Runs an enemy's one-beat area thrust. Prepare faces the player, stops movement and starts a
 * progress timer. Perform later resolves the hit against the player, notifies the attack component
 * groups, dashes forward and plays the thrust effects. Perform only ever passes the player entity,
 * or nothing, as a target. Interrupt and InterruptAtEvent cancel the same timer that IsInProgress
 * reads, and the second also cancels the indicator and staggers the enemy.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using EnemySequencesSystem;
using MibeNo.CharacterActionsSystem;

public class AreaAttackAction : MonoBehaviour, IHasUser, IMeleeDestructionAttack, IOneBeatAction, IInterruptableAction, IHasAttackType, IAttackBlockable, IAttackRange, IInterruptableAttack
{
    public string Name => gameObject.name;
    public GameObject User => user;
    public AttackType AttackType => this.attackHit.AttackType;
    private RythmContext RhythmContext => this.rhythmContextProvider.Result.GetValue();
    private CombatManager CombatManager => this.combatManagerProvider.Result.GetValue();
        
    [SerializeField] private GameObject user;
    [SerializeField] private ActionTimeState actionTimeState;
    [SerializeField] private ValueProvider<RythmContext> rhythmContextProvider;
    [SerializeField] private ValueProvider<CombatManager> combatManagerProvider;
    [SerializeField] private AttackLifeCycleComponents attackLifeCycleComponents;
    [SerializeField] private EnemyAttackComponents enemyAttackComponents;
    [SerializeField] private AttackHitComponents attackHitComponents;
    [SerializeField] private AttackHit attackHit;
    [SerializeField] private CharacterActions characterActions;
    [SerializeField] private CharacterMovement characterMovement;
    [SerializeField] private CharacterAnimations characterAnimations;
    [SerializeField] private CharacterActionsContext characterActionsContext;
    [SerializeField] private MovementController movementController;
    [SerializeField] private float dashDistance = 3f;
    [SerializeField] private AreaAttackLogic areaAttackLogic;
    [SerializeField] private ColliderAttackShape attackShape;
    [SerializeField] private ParticleSystem thrustParticles;
    [SerializeField] private InstantDash instantDash;
    [SerializeField] private AttackIndicatorComponent attackIndicatorComponent;

    public AttackHit.Result Perform(TimedEvent timedEvent, AttackResponse attackResponse)
    {
        var playerEntity = this.CombatManager.Player.GetComponent<Entity>();
        Entity[] damageableEntitiesInRange;

        // unevadableStateInRange is filled alongside the range test and only matters when the
        // player is outside the area, as checked in the return at the end.
        var inRange = this.areaAttackLogic.PlayerInAttackArea(attackShape, out var unevadableStateInRange);
        damageableEntitiesInRange = inRange
            ? new Entity[] { playerEntity } 
            : new Entity[]{};

        // The hit is resolved with a new AttackResponse for the player, built with a lambda that
        // returns false for any input, so the caller's attackResponse reaches only
        // OnNextWindowClose below.
        var attackResult = attackHit.PerformAttack(damageableEntitiesInRange, timedEvent, new AttackResponse(this.CombatManager.Player, _ => false, false), true, true);
        
        attackLifeCycleComponents.OnPerform(damageableEntitiesInRange);
        enemyAttackComponents.OnPerform(damageableEntitiesInRange);
        enemyAttackComponents.OnNextWindowClose(timedEvent, attackResponse, this.RhythmContext.TimeContext.TimeAtFrameStart);
        attackHitComponents.OnHitResult(attackResult.TargetHits, true);

        // Moves dashDistance units, 3 by default, along the user's forward axis as set by the
        // facing in Prepare.
        instantDash.DashInDirection(user.transform.forward, dashDistance);
        characterAnimations.Thrust.Play();
        thrustParticles.GetComponent<CustomUpdateParticles>().Play();

        // The array holds the player exactly when inRange is true, so this branch means the player
        // was outside the shape while areaAttackLogic reported an unevadable state in range; the
        // result is then rebuilt from the player's evasion instead of the raw hit.
        if (damageableEntitiesInRange.Contains(playerEntity) == false && unevadableStateInRange)
        {
            return this.areaAttackLogic.CreateAttackResultBasedOnEvasion(playerEntity, attackResult);
        }
        else
            return attackResult;
    }

    public void Prepare(TimedEvent timedEvent)
    {
        characterActionsContext.AttackPrepare(this,timedEvent, () => { characterAnimations.ThrustPrepare.Play(); }, true);
        // Progress lasts until the beat two after the closest one: closest beat 8 gives the time
        // remaining to beat 10.
        var anticipationTime = this.RhythmContext.BeatSystem.GetTimeToBeat(this.RhythmContext.BeatSystem.GetClosestBeat() + 2);
        actionTimeState.StartProgress(anticipationTime);
        // Aims at the end of a registered player movement, falling back to the player's current
        // position when none is registered.
        var position = this.CombatManager.RegisteredPlayerMovement?.EndPosition ?? this.CombatManager.Player.transform.position;
        characterMovement.FacePosition(position, true);
        movementController.Stop();


        enemyAttackComponents.OnWindowClose(timedEvent);
        enemyAttackComponents.OnPrepare(timedEvent);
    }

    public void VisualPrepare(TimedEvent timedEvent)
    {
        enemyAttackComponents.OnBeat(timedEvent);
    }

    public void Interrupt(object interruptionSource)
    {
        attackLifeCycleComponents.OnInterrupt();
        enemyAttackComponents.OnInterrupt();
        actionTimeState.Cancel();
    }

    public void InterruptAtEvent(TimedEvent timedEvent)
    {
        attackLifeCycleComponents.OnInterrupt();
        enemyAttackComponents.OnInterrupt();
        actionTimeState.Cancel();
        attackIndicatorComponent.InterruptAtEvent(timedEvent);
        // Unlike Interrupt, this also stops the indicator at the given event and triggers the
        // stagger action on the user's EnemyController.
        user.GetComponent<EnemyController>().StaggerAction.Perform();
    }

    public bool IsInProgress()
    {
        return actionTimeState.InProgress;
    }

    public bool IsResponseCorrect(AttackResponse attackResponse)
    {
        // A null response never counts as correct; otherwise it must be able to block the type
        // read from attackHit.
        return attackResponse != null && attackResponse.CanBlockAttackType(this.AttackType);
    }

    public IReadOnlyList<IDestructibleObject> GetObstaclesToDestroy(Vector2 direction)
    {
        return this.attackShape.GetDestructibleObstacles(direction);
    }

    public bool IsTargetInRange(Entity entity)
    {
        // Range is measured along the user's current forward direction, the same axis the Perform
        // dash uses.
        return attackShape.InRange(entity, user.transform.forward);
    }
}
