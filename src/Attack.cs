/*
 * Runs one directional attack and times it against the beat. PerformRaw turns the character,
 * gathers targets from the attack shape or from an override list, notifies every lifecycle
 * component and resolves the hits through AttackHit. Perform then calls StartTiming, which keeps
 * the attack in progress until the beat after the closest one and allows interruption only after a
 * fixed delay. Both tweens go into a tracker that is resynced whenever the time context's pause
 * state changes, and are killed on completion or on Cancel.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using MibeNo.Utility;
using DG.Tweening;
using System.Linq;
using MibeNo.CharacterActionsSystem;
using DG.Tweening.Core;

public class Attack : MonoBehaviour, IDirectionalAttack
{
    [SerializeField] protected GameObject user;
    [SerializeField] private IAttackShapeCtr attackShapeCtr;
    [SerializeField] private ValueProvider<AttackHit> attackHitProvider;
    [SerializeField] private ValueProvider<RythmContext> rhythmContextProvider;
    [SerializeField] private ValueProvider<TimeContext> timeContextProvider;
    [SerializeField] protected CharacterMovement characterMovement;
    /// <summary>
    /// Seconds, ignoring time scale, after StartTiming before canInterrupt turns on; with 0.25 the
    /// first quarter second of every attack cannot be interrupted.
    /// </summary>
    [SerializeField] private float uninterruptableDuration = 0.25f;

    /// <summary>
    /// Filled in Awake from the components on this GameObject; each gets the user assigned there
    /// and is called on perform and on cancel.
    /// </summary>
    protected IAttackLifeCycleComponent[] attackComponents;

    /// <summary>
    /// Holds the beat tween and the interrupt tween of the latest StartTiming so pause changes,
    /// completion and Cancel act on both together.
    /// </summary>
    private TweenTracker performTweensTracker = new();

    private bool inProgress = false;
    private bool canInterrupt = false;
    public Action OnPerform {get;set;}

    protected IAttackShape AttackShape => attackShapeCtr.Result;
    protected AttackHit AttackHit => attackHitProvider.Result.GetValue();
    private RythmContext RhythmContext => rhythmContextProvider.Result.GetValue();
    private TimeContext TimeContext => timeContextProvider.Result.GetValue();

    public GameObject User => user;
    public Action OnFinished { get; set;}

    public string Name => GetType().Name;
    /// <summary>
    /// True only after uninterruptableDuration has passed and before the beat tween completes.
    /// </summary>
    public bool CanInterrupt => inProgress && canInterrupt;

    private void Awake()
    {
        attackComponents = GetComponents<IAttackLifeCycleComponent>();
        foreach (var component in attackComponents)
        {
            component.User = user;
        }
    }

    private void Start()
    {
        // Paired with the removal in OnDestroy so the handler is detached when this component is
        // destroyed.
        this.TimeContext.OnPauseChanged += TimeContext_OnPauseChanged;
    }

    private void OnDestroy()
    {
        this.TimeContext.OnPauseChanged -= TimeContext_OnPauseChanged;
    }

    private void TimeContext_OnPauseChanged(bool paused)
    {
        TimeContextUtils.UpdateTweenTracker(this.TimeContext, performTweensTracker);
    }

    public AttackResult Perform(Vector2 direction, TimedEvent timedEvent, Action onFinished)
    {
        return Perform(direction, timedEvent, onFinished, targetsOverride: null);
    }

    public AttackResult Perform(Vector2 direction, TimedEvent timedEvent, Action onFinished, IReadOnlyList<Entity> targetsOverride)
    {
        var result = PerformRaw(direction, timedEvent, targetsOverride);

        StartTiming(onFinished);

        OnPerform?.Invoke();
        return result;
    }

    public AttackResult PerformRaw(Vector2 direction, TimedEvent timedEvent, IReadOnlyList<Entity> targetsOverride = null)
    {
        // A zero direction means keep the current facing: the movement direction is taken instead,
        // converted from top-down 3D to 2D.
        if (direction == Vector2.zero)
        {
            direction = SpaceUtils.TopDown3DTo2D(characterMovement.Direction);
        }
        characterMovement.FaceDirection(direction, force: false);

        // An override list is copied as given, with no range check; otherwise the shape is queried
        // with the direction converted back to 3D.
        var targets = targetsOverride != null ? targetsOverride.ToArray() : AttackShape.GetTargetsInRange(SpaceUtils.TopDown2DTo3D(direction));

        foreach (var comp in attackComponents)
        {
            comp.OnPerform(targets);
        }

        var result = AttackHit.PerformAttack(targets, timedEvent);

        var targetHits = result.TargetHits;

        // The AttackHit result is repackaged with this attack's user, its per-target hits and the
        // executed targets.
        return new AttackResult(User, targetHits, result.ExecutedTargets);
    }

    protected void StartTiming(Action onFinished)
    {
        inProgress = true;
        canInterrupt = false;
        // The wait lasts until the beat after the closest one; if the closest beat is 7, the
        // attack ends on beat 8. The empty callback does nothing, and the end-of-attack work is in
        // OnComplete.
        Tween tween = DOVirtual.DelayedCall(RhythmContext.BeatSystem.GetTimeToBeat(RhythmContext.BeatSystem.GetClosestBeat() + 1), () => { }, ignoreTimeScale: true).OnComplete(() =>
        {
            inProgress = false;
            canInterrupt = false;
            onFinished?.Invoke();
            OnFinished?.Invoke();

            // After finishing, any tracked tween still running, such as the interrupt tween on a
            // very short beat, is killed without completing.
            performTweensTracker.KillTrackedTweens(complete: false);
        });

        Tween can_interrupt_tween = DOVirtual.DelayedCall(uninterruptableDuration, () =>
        {
            canInterrupt = true;
        }, ignoreTimeScale: true);

        performTweensTracker.Register(new Tween[] {tween});
        performTweensTracker.Register(new Tween[] {can_interrupt_tween});
    }

    public void Cancel()
    {
        foreach (var comp in attackComponents)
        {
            comp.OnInterrupt();
        }

        // Components hear the interrupt first, then the tracked tweens are killed with complete
        // set to true.
        performTweensTracker.KillTrackedTweens(complete: true);
    }

    public bool IsResponseCorrect(AttackResponse attackResponse) => AttackHit.IsResponseCorrect(attackResponse);

    public bool InRange(Entity target) => InRange(target, characterMovement.Direction);

    /// <summary>
    /// Queries the shape in the given direction without turning the character, and checks whether
    /// the target is among the results.
    /// </summary>
    public bool InRange(Entity target, Vector3 attackDirection)
    {
        return AttackShape.GetTargetsInRange(attackDirection).Contains(target);
    }
    public bool IsInProgress() => false;

    public bool IsRanged() => false;
}
