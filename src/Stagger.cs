/*
 * Briefly staggers a character. The action is allowed when nothing is in progress, or when only
 * movement and stun actions are. It plays a pose, stops movement and stays in progress until a
 * delayed call clears the flag after the duration. The tween is registered with a tracker that is
 * updated whenever the time context's pause state changes, so the timer follows pausing. Interrupt
 * kills the tween and clears the flag.
 */
using System.Linq;
using DG.Tweening;
using MibeNo.CharacterActionsSystem;
using UnityEngine;

public class Stagger : CharacterActionBase, IInterruptableAction, ITimedAction
{
    [SerializeField]
    private ValueProvider<TimeContext> timeContextProvider;

    [SerializeField]
    private CharacterActions characterActions;
    [SerializeField]
    private Entity entity;
    [SerializeField]
    private CharacterAnimations characterAnimations;
    [SerializeField]
    private MovementController movementController;

    [SerializeField]
    private float duration = 0.2f;

    private CharacterActionBehaviour characterAction;
    DG.Tweening.Tween performTween;

    TweenTracker tweenTracker = new TweenTracker();

    public bool IsInProgress()
    {
        return InProgress;
    }

    bool InProgress { get; set; }

    private TimeContext TimeContext => timeContextProvider.Result.GetValue();

    private void Awake()
    {
        characterAction = new CharacterActionBehaviour(
            () => characterActions.NoActionInProgress() || characterActions.GetActionsInProgress().All(x => x is MovementAction || x is Stun), this);
    }

    private void Start()
    {
        // The subscription made in Start must stay paired with its removal in OnDestroy.
        TimeContext.OnPauseChanged += TimeContext_OnPauseChanged;
    }

    private void OnDestroy()
    {
        TimeContext.OnPauseChanged -= TimeContext_OnPauseChanged;
    }

    private void TimeContext_OnPauseChanged(bool obj)
    {
        TimeContextUtils.UpdateTweenTracker(TimeContext, tweenTracker);
    }

    public void Perform()
    {
        Perform(duration);
    }

    public void Perform(float duration)
    {
        characterAction.Perform(() =>
        {
            InProgress = true;
            characterAnimations.StaggerPose.Play();
            movementController.Stop();

            // ignoreTimeScale ignores timeScale; pausing is handled only through the tracker.
            performTween = DOVirtual.DelayedCall(duration, () => InProgress = false, ignoreTimeScale: true);

            tweenTracker.Register(performTween);
        });
    }

    public void Interrupt(object interruptionSource)
    {
        // Kill is skipped for a tween that has already completed.
        if (performTween.IsActive())
        {
            performTween.Kill();
        }
        InProgress = false;
    }
}
