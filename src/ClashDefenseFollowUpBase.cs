/*
 * Chained follow-up to a clash defence that plays a time-controlled animation stretched to end at
 * a target time. In-progress is derived from time: the action counts as running while the
 * frame-start time is at or before finishTime, so there is no flag to clear and Interrupt does
 * nothing. It can start when no high-priority action runs or while the clash is in progress.
 * CanInterrupt being true makes it low priority in CharacterActionsContext while it runs.
 */
using MibeNo.CharacterActionsSystem;
using UnityEngine;

public abstract class ClashDefenseFollowUpBase : CharacterActionBase, IChainedAction
{
    [SerializeField] private CharacterActions characterActions;
    [SerializeField] private CharacterActionsContext characterActionsContext;
    [SerializeField] private ValueProvider<RythmContext> rhythmContextProvider;
    [SerializeField] private CharacterAnimations characterAnimations;
    [SerializeField] private ClashActionBase clashAction;

    private CharacterActionBehaviour characterAction;

    /// <summary>
    /// MinValue keeps IsInProgress false until the first Perform.
    /// </summary>
    private double finishTime = double.MinValue;

    protected abstract CharacterAnimations.TimeControlledCustomStateAnimation GetCounterOffenceFollowUpAnimation(CharacterAnimations characterAnimations);

    public bool CanInterrupt => true;

    public bool IsInProgress() => TimeContext.TimeAtFrameStart <= finishTime;


    private TimedEventsQueue TimedEventsQueue => rhythmContextProvider.Result.GetValue().TimedEventsQueue;
    private TimeContext TimeContext => rhythmContextProvider.Result.GetValue().TimeContext;


    private void Awake()
    {
        characterAction = new CharacterActionBehaviour(
            () => characterActionsContext.NoHighPriorityActionsInProgress() ||
                clashAction.IsInProgress(),
            this);
        characterAction.SetInterruptBehaviour(new InterruptAllBehaviour(characterActions));
    }

    public void Perform(TimedEvent endTimedEvent = null)
    {
        characterAction.Perform(() =>
        {
            // Without an explicit end event, the next event in the rhythm queue sets the end time.
            // For example, a target of 12.5 with a frame start of 12.0 plays the animation over
            // 0.5 s.
            finishTime = (endTimedEvent ?? TimedEventsQueue.NextEvent).TimeRange.TargetTime;
            GetCounterOffenceFollowUpAnimation(characterAnimations).PlayWithDuration((float)(finishTime - TimeContext.TimeAtFrameStart));
            OnPerform();
        });
    }

    public bool CanPerform()
    {
        return characterAction.CanPerform();
    }

    public void Interrupt(object interruptionSource) { }

    protected virtual void OnPerform() { }
}
