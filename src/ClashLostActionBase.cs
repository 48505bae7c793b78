/*
 * Base for a stagger action played when a clash is lost. It stays in progress until the target
 * time of the next rhythm event, which is read from the timed events queue when Perform runs. The
 * subclass chooses the stagger animation.
 */
using System;
using System.Linq;
using MibeNo.Animations;
using MibeNo.CharacterActionsSystem;
using MibeNo.MovementSystems;
using UnityEngine;
using Assets.IUnified;

public abstract class ClashLostActionBase : CharacterActionBase, IChainedAction
{
    [SerializeField]
    private CharacterActions characterActions;
    [SerializeField]
    private CharacterAnimations characterAnimations;
    [SerializeField]
    private CharacterActionsContext characterActionsContext;
    [SerializeField]
    private ValueProvider<RythmContext> rhythmContextProvider;
    [SerializeField]
    private CharacterActionCtr[] simultaneousActions;

    public bool CanInterrupt => true;

    private TimedEventsQueue TimedEventsQueue => rhythmContextProvider.Result.GetValue().TimedEventsQueue;
    private TimeContext TimeContext => rhythmContextProvider?.Result.GetValue().TimeContext;

    private CharacterActionBehaviour characterActionBehaviour;

    private void Awake()
    {
        // Can start when no high-priority action is running, or when any of the listed
        // simultaneous actions is running.
        characterActionBehaviour = new CharacterActionBehaviour(
            () => characterActionsContext.NoHighPriorityActionsInProgress()
            || simultaneousActions.Any(x => x.Result.IsInProgress()), this);
        characterActionBehaviour.SetInterruptBehaviour(new SimpleInterruptBehaviour(() =>
        {
            // When this action starts, it interrupts every interruptable action except the
            // simultaneous ones.
            return characterActions.InterruptableActions.Except(simultaneousActions.Select(x => x.Result)).ToList();
        }));
    }

    public void Perform()
    {
        characterActionBehaviour.Perform(() =>
        {
            // Ties the stagger to the upcoming beat, whatever the animation's own length.
            finishTime = TimedEventsQueue.NextEvent.TimeRange.TargetTime;
            GetClashLostStaggerAnimation(characterAnimations).Play();
        });
    }

    public void Interrupt(object interruptionSource)
    {
    }

    public bool IsInProgress()
    {
        // Inclusive comparison. Example: finish time 12.5 gives in progress at 12.4 and at 12.5,
        // but not at 12.6.
        return TimeContext.TimeAtFrameStart <= finishTime;
    }

    protected abstract IAnimation GetClashLostStaggerAnimation(CharacterAnimations characterAnimations);

    /// <summary>
    /// Starting at double.MinValue keeps IsInProgress false until the first Perform.
    /// </summary>
    private double finishTime = double.MinValue;

    /// <summary>
    /// Serializable wrapper whose Result yields an IInterruptableAction. It is read only by the
    /// lambdas built in Awake.
    /// </summary>
    [Serializable]
    private class CharacterActionCtr : IUnifiedContainer<IInterruptableAction>
    {
    }
}
