/*
 * Plays a clash-break animation and reports itself in progress for 0.15 s, which a DOTween delayed
 * call measures. It starts only when no high-priority action is running, and it interrupts all
 * actions through InterruptAllBehaviour. The tween is registered with a TweenTracker, which
 * TimeContextUtils updates whenever the time context's pause state changes, so the timer follows
 * game pauses.
 */
using DG.Tweening;
using MibeNo.Animations;
using MibeNo.CharacterActionsSystem;
using UnityEngine;

public abstract class ClashBreakActionBase : CharacterActionBase, IInterruptableAction
{
    [SerializeField] private ValueProvider<TimeContext> timeContextProvider;
    [SerializeField] private CharacterActions characterActions;
    [SerializeField] private CharacterActionsContext characterActionsContext;
    [SerializeField] private CharacterAnimations characterAnimations;

    private TweenTracker tweenTracker = new();

    private CharacterActionBehaviour characterAction;
    private Tween performTween;
    private bool inProgress;

    protected abstract IAnimation GetClashBreakAnimation(CharacterAnimations characterAnimations);

    private TimeContext TimeContext => timeContextProvider.Result.GetValue();


    private void Awake()
    {
        characterAction = new CharacterActionBehaviour(characterActionsContext.NoHighPriorityActionsInProgress, this);
        characterAction.SetInterruptBehaviour(new InterruptAllBehaviour(characterActions));
    }

    private void Start()
    {
        // The time context is read through the provider on each access. This subscription is
        // matched by the removal in OnDestroy.
        TimeContext.OnPauseChanged += TimeContext_OnPauseChanged;
    }

    private void OnDestroy()
    {
        TimeContext.OnPauseChanged -= TimeContext_OnPauseChanged;
    }

    private void TimeContext_OnPauseChanged(bool paused)
    {
        TimeContextUtils.UpdateTweenTracker(TimeContext, tweenTracker);
    }

    public void Perform()
    {
        characterAction.Perform(() =>
        {
            inProgress = true;

            GetClashBreakAnimation(characterAnimations).Play();

            // The in-progress window is 0.15 s. The callback clears the flag unless Interrupt has
            // already done so.
            performTween = DOVirtual
                .DelayedCall(0.15f, () => inProgress = false);
            tweenTracker.Register(performTween);
        });
    }

    public void Interrupt(object interruptionSource)
    {
        if (performTween.IsActive())
        {
            // Kill(true) completes the tween, so its callback runs and clears the flag. The line
            // below clears the flag as well when no tween is active.
            performTween.Kill(true);
        }
        inProgress = false;
    }

    public bool IsInProgress()
    {
        return inProgress;
    }
}
