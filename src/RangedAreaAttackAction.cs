/*
 * Runs an enemy's ranged area attack. Prepare interrupts other actions and stores this prepare
 * event, with the next queued event as the target. It starts a progress timer that lasts until two
 * beats past the closest beat, faces where the player is heading, stops movement and notifies the
 * attack components. While both events are stored, Update widens the area indicator fill across
 * that time span. Perform hits the player only when inside the area and notifies the lifecycle and
 * attack components. If the player escaped the area but has insufficient balance, the result comes
 * from the evasion logic instead. Both interrupt paths notify the components and cancel the timer,
 * and InterruptAtEvent also staggers the enemy.
 */
using System.Linq;
using MibeNo.CharacterActionsSystem;
using UnityEngine;
using EnemySequencesSystem;
using Unity.VisualScripting;
using Utility;

public class RangedAreaAttackAction : MonoBehaviour,
    IHasUser, IMeleeDestructionAttack, IOneBeatAction, IInterruptableAction, IHasAttackType, IAttackRange, IInterruptableAttack, IAttackBlockable
{
    [SerializeField] private GameObject user;
    [SerializeField] private ActionTimeState actionTimeState;
    [SerializeField] private ValueProvider<RythmContext> rhythmContextProvider;
    [SerializeField] private ValueProvider<CombatManager> combatManagerProvider;
    [SerializeField] private AttackLifeCycleComponents attackLifeCycleComponents;
    [SerializeField] private EnemyAttackComponents enemyAttackComponents;
    [SerializeField] private AttackHit attackHit;
    [SerializeField] private ColliderAttackShape attackShape;
    [SerializeField] private CharacterActions characterActions;
    [SerializeField] private CharacterMovement characterMovement;
    [SerializeField] private CharacterAnimations characterAnimations;
    [SerializeField] private MovementController movementController;
    [SerializeField] private AreaAttackLogic areaAttackLogic;
    [SerializeField] private UnityEngine.Rendering.Universal.DecalProjector areaIndicatorFill;
    [SerializeField] private AttackIndicatorComponent attackIndicatorComponent;

    /// <summary>
    /// The following queued event, stored by Prepare; together with prepareTimedEvent it drives the
    /// indicator fill.
    /// </summary>
    private TimedEvent targetEvent;
    private TimedEvent prepareTimedEvent;
    
    public string Name => gameObject.name;
    public GameObject User => user;

    public AttackType AttackType => attackHit.AttackType;

    private RythmContext RhythmContext => rhythmContextProvider.Result.GetValue();
    private CombatManager CombatManager => combatManagerProvider.Result.GetValue();

    private void Update()
    {
        if (prepareTimedEvent != null && targetEvent != null)
        {
            // InverseLerp clamps to 0 to 1. Example: prepare at 2.0, target at 3.0 with a visual
            // offset of 0.1, and time 2.55 give 0.5, so the fill is at half width. After the
            // target time the fill stays at full width.
            var progress = Mathf.InverseLerp((float)prepareTimedEvent.TimeRange.TargetTime,
                (float)targetEvent.TimeRange.TargetTime + RhythmContext.LatencySettings.VisualOffsetRelativeToTimedEvents,
                RhythmContext.TimeContext.PreciseTime);
            areaIndicatorFill.transform.localScale = new Vector3(progress, 1, 1);
        }
    }

    public AttackHit.Result Perform(TimedEvent timedEvent, AttackResponse attackResponse)
    {
        var player = CombatManager.Player.GetComponent<Entity>();
        // PlayerInAttackArea also reports, through the out value, whether insufficient balance
        // applies. The targets array is either just the player or empty.
        var targets = areaAttackLogic.PlayerInAttackArea(attackShape, out bool insufficientBalance)
            ? new[] { CombatManager.Player.GetComponent<Entity>() }
            : new Entity[] { };

        var hitResult = attackHit.PerformAttack(targets, timedEvent,
            new AttackResponse(CombatManager.Player, attackType => false));

        attackLifeCycleComponents.OnPerform(targets);
        enemyAttackComponents.OnPerform(targets);
        enemyAttackComponents.OnNextWindowClose(timedEvent, attackResponse, RhythmContext.TimeContext.TimeAtFrameStart);
        characterAnimations.ShootPenetratingAttack_Attack.Play();

        // This applies only when the player was not among the targets and the area check reported
        // insufficient balance.
        if (!targets.Contains(player) && insufficientBalance)
        {
            return areaAttackLogic.CreateAttackResultBasedOnEvasion(player, hitResult);
        }
            
        return hitResult;
    }

    public void Prepare(TimedEvent timedEvent)
    {
        characterActions.InterruptAllActions(this);
        
        // The next queued event is the moment the attack lands, so it is stored as the target.
        targetEvent = RhythmContext.TimedEventsQueue.TimedEvents.GetNextItem(timedEvent);
        prepareTimedEvent = timedEvent;

        var durationTicks = RhythmContext.BeatSystem.GetClosestBeat() + 2;
        
        actionTimeState.StartProgress(RhythmContext.BeatSystem.GetTimeToBeat(durationTicks), 0);

        // The enemy aims at the end of the player's registered movement when there is one,
        // otherwise at the player's current position.
        var position = CombatManager.RegisteredPlayerMovement?.EndPosition 
                           ?? CombatManager.Player.transform.position;
        
        characterMovement.FacePosition(position);
        
        characterAnimations.ShootPenetratingAttack_Prepare.Play();
        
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
        attackIndicatorComponent.InterruptAtEvent(timedEvent);
        attackLifeCycleComponents.OnInterrupt();
        enemyAttackComponents.OnInterrupt();
        actionTimeState.Cancel();
        
        user.GetComponent<EnemyController>().StaggerAction.Perform();
    }

    public bool IsInProgress() => actionTimeState.InProgress;
    public bool IsResponseCorrect(AttackResponse attackResponse)
    {
        // A null response is never correct. Otherwise the check depends only on whether the
        // response can block this attack type.
        return attackResponse != null && attackResponse.CanBlockAttackType(AttackType);
    }

    public System.Collections.Generic.IReadOnlyList<IDestructibleObject> GetObstaclesToDestroy(Vector2 direction)
    {
        return attackShape.GetDestructibleObstacles(direction);
    }

    public bool IsTargetInRange(Entity entity)
    {
        // Range is measured along the user's current forward direction, not along a passed
        // direction as in the obstacle query.
        return attackShape.InRange(entity, user.transform.forward);
    }
}
