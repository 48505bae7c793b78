/*
 * Times an action with two tweens: one ends it after the full duration and one opens the interrupt
 * window after the uninterruptable delay. Both go into a tween tracker that is refreshed from the
 * time context whenever its pause flag changes. Starting a new action completes any running one
 * first, and Cancel kills the tracked tweens.
 */
using System.Linq;
using DG.Tweening;
using UnityEngine;

public class ActionTimeState : MonoBehaviour
{
    [SerializeField] ValueProvider<TimeContext> timeContextProvider;

    TweenTracker performTweensTracker = new TweenTracker();

    public System.Action OnFinished { get; set; }
    public bool InProgress { get; private set; }
    public bool CanInterrupt { get; private set; }

    TimeContext TimeContext => timeContextProvider.Result.GetValue();

    void Start()
    {
        TimeContext.OnPauseChanged += TimeContext_OnPauseChanged;
    }

    private void OnDestroy()
    {
        TimeContext.OnPauseChanged -= TimeContext_OnPauseChanged;
        performTweensTracker.KillTrackedTweens(false);
    }

    void TimeContext_OnPauseChanged(bool obj)
    {
        TimeContextUtils.UpdateTweenTracker(TimeContext, performTweensTracker);
    }

    public void StartProgress(float duration, float uninterruptableDuration = 0, System.Action onComplete = null)
    {
        // A restart completes the running action first, so its onComplete runs; the copy is needed
        // because completion kills tracked tweens during the loop.
        foreach (var tween in performTweensTracker.ActiveTweens.ToList())
            tween.Complete();

        InProgress = true;
        CanInterrupt = false;

        // The delayed call's body is empty and the work sits in OnComplete, so it also runs when
        // Complete() forces an early finish; the final true makes the delay ignore Unity's time
        // scale.
        var timeTween = DOVirtual.DelayedCall(duration, () => { }, true).OnComplete(() =>
        {
            InProgress = false;
            CanInterrupt = false;
            onComplete?.Invoke();
            OnFinished?.Invoke();

            performTweensTracker.KillTrackedTweens(false);
        });
        // With the default of zero, CanInterrupt turns true at once; if this delay is longer than
        // duration the completion above kills this tween and CanInterrupt stays false.
        var interruptTween = DOVirtual.DelayedCall(uninterruptableDuration, () => CanInterrupt = true, true);

        performTweensTracker.Register(timeTween);
        performTweensTracker.Register(interruptTween);
    }

    public void Cancel()
    {
        performTweensTracker.KillTrackedTweens(true);
    }
}
