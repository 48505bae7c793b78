/*
 * Runs one step of an enemy light attack. Each attack path plays the light-attack animation for
 * attackIndex, turns the character toward the given direction and passes hit resolution to
 * MeleeAttackLogic. The dash variants also run DashAttackLogic first, on the same target array.
 * Prepare starts the step: it plays a left or right wind-up through the actions context and starts
 * a progress timer that IsInProgress reads. Interrupt and InterruptAtEvent cancel that timer along
 * with the melee logic. Range, destination and obstacle queries go straight to the dash logic.
 */
using EnemySequencesSystem;
using System;
using System.Collections.Generic;
using System.Linq;
using MibeNo.CharacterActionsSystem;
using MibeNo.MovementSystems;
using MibeNo.Utility;
using UnityEngine;

public class EnemyLightAttack : MonoBehaviour,
    IHasUser, IOneBeatAction, IInterruptableAction, ITimedAction, ICharacterAction, IHasAttackType, IAttackBlockable, IDashAttack, IMeleeDestructionAttack, IAttackRange
{
    // ACTIONS COMPONENTS //

    [SerializeField]
    private GameObject user;
    [SerializeField]
    private ActionTimeState actionTimeState;
    [SerializeField]
    private MeleeAttackLogic meleeAttackLogic;
    [SerializeField]
    private DashAttackLogic dashAttackLogic;

    // OTHERS //

    [SerializeField]
    private ValueProvider<RythmContext> rhythmContextProvider;
    [SerializeField]
    private ValueProvider<CombatManager> combatManagerContextProvider;
    [SerializeField]
    private CharacterActions characterActions;
    [SerializeField]
    private CharacterActionsContext characterActionsContext;
    [SerializeField]
    private CharacterAnimations characterAnimations;
    [SerializeField]
    private CharacterDirection characterDirection;
    [SerializeField]
    private int attackIndex;

    // PROPERTIES //

    public GameObject User => user;
    /// <summary>
    /// IsResponseCorrect checks block responses against this attack type, which comes from the
    /// melee logic.
    /// </summary>
    public AttackType AttackType => meleeAttackLogic.AttackType;
    public string Name => gameObject.name;
    public float NoTargetDashDistance => dashAttackLogic.NoTargetDashDistance;
    public float MinDistanceFromTarget => dashAttackLogic.MinDistanceFromTarget;
    public float PreferredDashDistanceWithTarget => dashAttackLogic.PreferredDashDistanceWithTarget;
    private RythmContext RhythmContext => rhythmContextProvider.Result.GetValue();
    private CombatManager CombatManager => combatManagerContextProvider.Result.GetValue();

    // PUBLIC METHODS //

    public AttackHit.Result PerformWithDash(TimedEvent timedEvent, Vector2 direction, AttackResponse attackResponse, double time)
    {
        // Targets are collected in the given direction before the dash runs, and that one array
        // drives both the dash and the melee hit.
        Entity[] targets = dashAttackLogic.GetTargetsInRange(direction);

        characterAnimations.LightAttack.Play(attackIndex, RhythmContext.BeatSystem.SecondsPerBeat);
        characterDirection.FaceDirection(direction.TopDown2DTo3D());
        dashAttackLogic.Perform(targets, direction);
        // Every light-attack path hits all its targets and shows hit FX; only the target source
        // differs between overloads.
        return meleeAttackLogic.Perform(targets: targets,
                                  timedEvent: timedEvent,
                                  attackResponse: attackResponse,
                                  time: time,
                                  useHitFX: true);
    }
    public AttackHit.Result PerformWithDash(Entity target, TimedEvent timedEvent, Vector2 direction, AttackResponse attackResponse, double time)
    {
        // A null target becomes an empty array, so the animation, dash and melee call still run
        // with nothing to hit.
        Entity[] targets = target != null ? new Entity[] { target } : Array.Empty<Entity>();

        characterAnimations.LightAttack.Play(attackIndex, RhythmContext.BeatSystem.SecondsPerBeat);
        characterDirection.FaceDirection(direction.TopDown2DTo3D());
        dashAttackLogic.Perform(targets, direction);
        return meleeAttackLogic.Perform(targets: targets,
                                  timedEvent: timedEvent,
                                  attackResponse: attackResponse,
                                  time: time,
                                  useHitFX: true);
    }
    /// <summary>
    /// Same as the dash overload but without any dash, so the user stays in place and only the
    /// supplied target can be hit.
    /// </summary>
    public AttackHit.Result Perform(Entity target, TimedEvent timedEvent, Vector2 direction, AttackResponse attackResponse, double time)
    {
        characterAnimations.LightAttack.Play(attackIndex, RhythmContext.BeatSystem.SecondsPerBeat);
        characterDirection.FaceDirection(direction.TopDown2DTo3D());
        return meleeAttackLogic.Perform(targets: target != null ? new Entity[] { target } : Array.Empty<Entity>(),
                                              timedEvent: timedEvent,
                                              attackResponse: attackResponse,
                                              time: time,
                                              useHitFX: true);
    }
    public void Prepare(TimedEvent timedEvent)
    {
        // Even indices use the right-side wind-up and odd indices the left, so with indices 0, 1,
        // 2 consecutive combo steps alternate right, left, right.
        CharacterAnimations.CustomStateAnimation animation = attackIndex % 2 == 0
            ? characterAnimations.LightAttackPrepareRight
            : characterAnimations.LightAttackPrepareLeft;
        characterActionsContext.AttackPrepare(this, timedEvent, animation.Play, true);

        // Example: if the closest beat is 10, the timer runs until beat 12. GetTimeToBeat turns
        // that into seconds, and IsInProgress stays true for that span unless Interrupt or
        // InterruptAtEvent cancels it.
        int nextTimedBeat = RhythmContext.BeatSystem.GetClosestBeat() + 2;
        float timeToBeat = RhythmContext.BeatSystem.GetTimeToBeat(nextTimedBeat);
        actionTimeState.StartProgress(timeToBeat);
        meleeAttackLogic.Prepare(timedEvent);
    }
    public void VisualPrepare(TimedEvent timedEvent) => meleeAttackLogic.VisualPrepare(timedEvent);
    public void Interrupt(object interruptionSource)
    {
        meleeAttackLogic.Interrupt();
        actionTimeState.Cancel();
    }
    public void InterruptAtEvent(TimedEvent timedEvent)
    {
        meleeAttackLogic.InterruptAtEvent(timedEvent);
        actionTimeState.Cancel();
    }
    public bool IsInProgress() => actionTimeState.InProgress;
    /// <summary>
    /// A null response never counts as a block. Otherwise the response must be able to block this
    /// attack's type.
    /// </summary>
    public bool IsResponseCorrect(AttackResponse attackResponse) => attackResponse != null && attackResponse.CanBlockAttackType(AttackType);
    public Vector3 GetAttackDestination(Vector2 direction, Func<RaycastHit, bool> isHitValid = null) => 
        dashAttackLogic.GetAttackDestination(direction, isHitValid);
    public IReadOnlyList<IDestructibleObject> GetObstaclesToDestroy(Vector2 direction) =>
        dashAttackLogic.GetObstaclesToDestroy(direction);
    /// <summary>
    /// The check uses the enemy's current facing, flattened to top-down 2D, not a requested
    /// direction, so an entity outside the range in front of it reports false.
    /// </summary>
    public bool IsTargetInRange(Entity entity) =>
        dashAttackLogic.GetTargetsInRange(transform.forward.TopDown3DTo2D()).Contains(entity);
}
