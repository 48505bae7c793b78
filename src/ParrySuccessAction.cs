/*
 * Wraps ParrySuccess as a character action. Perform runs it through a CharacterActionBehaviour
 * gate and then raises OnPerformed with the blocked attack type. PerformOnlyFX plays the effects
 * without the gate. Interrupt cancels the parry window. Progress and interruptibility are read
 * straight from ParrySuccess.
 */
using System;
using UnityEngine;
using MibeNo.CharacterActionsSystem;
using Utility;

public class ParrySuccessAction : CharacterActionBase, IChainedAction
{
    public bool CanInterrupt => parrySuccess.CanInterrupt;

    [SerializeField]
    private CharacterActions characterActions;
    [SerializeField]
    private CharacterActionsContext characterActionsContext;
    [SerializeField]
    private ParrySuccess parrySuccess;

    [SerializeField]
    private ClashDefenseFollowUpBase[] clashFollowUpActions;
    [SerializeField]
    private ParryAction blockAction;

    private CharacterActionBehaviour characterAction;

    public event Action<AttackType> OnPerformed;

    public bool IsInProgress() => parrySuccess.InProgress;

    private void Awake()
    {
        // Because && binds tighter than ||, the action is allowed either when no high-priority
        // action runs and no clash follow-up is in progress, or whenever blockAction is in
        // progress.
        characterAction = new CharacterActionBehaviour(
            () => characterActionsContext.NoHighPriorityActionsInProgress() && 
                    (clashFollowUpActions.None(x => x.IsInProgress())) || (blockAction != null && blockAction.IsInProgress()),
            this);
        characterAction.SetInterruptBehaviour(new InterruptAllBehaviour(characterActions));
    }

    public void Perform(Vector3 attackPosition, TimedEvent timedEvent, AttackType blockedAttackType, TimedEvent endTimedEvent = null, bool lightParry = false)
    {
        characterAction.Perform(() => 
        {
            parrySuccess.Perform(attackPosition, timedEvent, endTimedEvent, lightParry);
            OnPerformed?.Invoke(blockedAttackType);
        });
    }

    /// <summary>
    /// Perform only sound and particles.
    /// </summary>
    public void PerformOnlyFX(TimedEvent timedEvent, bool lightParry = false)
    {
        parrySuccess.ShowFX(timedEvent, lightParry);
    }

    public bool CanPerform() => characterAction.CanPerform();

    /// <summary>
    /// Interrupting only ends ParrySuccess's window and flags; effects already played keep running.
    /// </summary>
    public void Interrupt(object interruptionSource)
    {
        parrySuccess.Cancel();
    }
}
