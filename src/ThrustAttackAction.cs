/*
 * Runs an enemy's thrust dash attack. Prepare goes through characterActionsContext.AttackPrepare
 * with a callback that plays the thrust prepare animation. It also starts a progress timer ending
 * two beats after the closest beat and prepares the melee logic. Perform plays the thrust
 * animation and particles, collects targets along the dash direction, faces that way, performs the
 * dash, and then applies the melee hit to those same targets. Range, destination and obstacle
 * queries all go through the dash logic, so one set of rules decides who is hit and who counts as
 * in range. InterruptAtEvent does everything Interrupt does, and also signals the indicator and
 * staggers the enemy.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using EnemySequencesSystem;
using MibeNo.Animations;
using MibeNo.CharacterActionsSystem;
using MibeNo.Utility;
using UnityEngine;

public class ThrustAttackAction : MonoBehaviour, IHasAttackType, IDashAttack, IOneBeatAction, IInterruptableAction, IMeleeDestructionAttack, IHasUser, IAttackRange, IInterruptableAttack, IAttackBlockable
{
    [SerializeField] private GameObject user;
    [SerializeField] private ActionTimeState actionTimeState;
    [SerializeField] private MeleeAttackLogic meleeAttackLogic;
    [SerializeField] private DashAttackLogic dashAttackLogic;
    [SerializeField] private ValueProvider<RythmContext> rhythmContextProvider;
    [SerializeField] private ValueProvider<CombatManager> combatManagerContextProvider;
    [SerializeField] private CharacterActions characterActions;
    [SerializeField] private CharacterActionsContext characterActionsContext;
    [SerializeField] private CharacterAnimations characterAnimations;
    [SerializeField] private CharacterDirection characterDirection;
    [SerializeField] private ParticleSystem thrustParticles;
    [SerializeField] private AttackIndicatorComponent attackIndicatorComponent;
    
    public GameObject User => user;
    public AttackType AttackType => meleeAttackLogic.AttackType;
    public string Name => gameObject.name;

    private RythmContext RhythmContext => rhythmContextProvider.Result.GetValue();
    private CombatManager CombatManager => combatManagerContextProvider.Result.GetValue();

    public AttackHit.Result Perform(TimedEvent timedEvent, Vector2 direction, AttackResponse attackResponse,
        double time)
    {
        var animation = GetAttackAnimation(characterAnimations);
        animation.Play();
        // The particle object must carry a CustomUpdateParticles component; otherwise the call
        // throws.
        thrustParticles.GetComponent<CustomUpdateParticles>().Play();
        
        // Targets are gathered before the dash moves the character, so who gets hit depends on the
        // starting position.
        var targets = dashAttackLogic.GetTargetsInRange(direction);
        
        characterDirection.FaceDirection(direction.TopDown2DTo3D());
        dashAttackLogic.Perform(targets, direction);
        
        // The caller-supplied time is passed to the melee logic, rather than reading the rhythm
        // clock here.
        var performResult = meleeAttackLogic.Perform(targets, timedEvent, attackResponse, time);
        
        return performResult;
    }

    public void Prepare(TimedEvent timedEvent)
    {
        characterActionsContext.AttackPrepare(this, timedEvent, () =>
        {
            var animation = GetPrepareAnimation(characterAnimations);
            animation.Play();
        }, true);

        // Example: a closest beat of 7 keeps the action in progress until beat 9.
        var durationTicks = RhythmContext.BeatSystem.GetClosestBeat() + 2;
        actionTimeState.StartProgress(RhythmContext.BeatSystem.GetTimeToBeat(durationTicks), 0);
        
        meleeAttackLogic.Prepare(timedEvent);
    }

    public void VisualPrepare(TimedEvent timedEvent)
    {
        meleeAttackLogic.VisualPrepare(timedEvent);
    }

    public void Interrupt(object interruptionSource)
    {
        meleeAttackLogic.Interrupt();
        actionTimeState.Cancel();
    }

    public void InterruptAtEvent(TimedEvent timedEvent)
    {
        meleeAttackLogic.Interrupt();
        actionTimeState.Cancel();
        
        attackIndicatorComponent.InterruptAtEvent(timedEvent);
        user.GetComponent<EnemyController>().StaggerAction.Perform();
    }

    public bool IsInProgress() => actionTimeState.InProgress;

    public bool IsResponseCorrect(AttackResponse attackResponse)
    {
        // A null response is never correct. Otherwise blocking depends only on the attack type.
        return attackResponse != null && attackResponse.CanBlockAttackType(AttackType);
    }

    public Vector3 GetAttackDestination(Vector2 direction, Func<RaycastHit, bool> isHitValid = null)
    {
        return dashAttackLogic.GetAttackDestination(direction, isHitValid);
    }

    public IReadOnlyList<IDestructibleObject> GetObstaclesToDestroy(Vector2 direction)
    {
        return dashAttackLogic.GetObstaclesToDestroy(direction);
    }

    public bool IsTargetInRange(Entity entity)
    {
        // The full target list is built along the current forward direction flattened to 2D, and
        // then checked for this entity.
        return dashAttackLogic.GetTargetsInRange(transform.forward.TopDown3DTo2D()).Contains(entity);
    }
    
    /// <summary>
    /// Both animation choices go through these helpers, so Prepare and Perform read the clips from
    /// the CharacterAnimations object they are given.
    /// </summary>
    private IAnimation GetPrepareAnimation(CharacterAnimations characterAnimations) => characterAnimations.ThrustPrepare;
    private IAnimation GetAttackAnimation(CharacterAnimations characterAnimations) => characterAnimations.Thrust;
}
