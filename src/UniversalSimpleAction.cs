/*
 * Runs a one-off character action. Perform asks the character's actions to interrupt all actions,
 * passing itself, starts a timer of the given length, then invokes the callback. Interrupting
 * cancels the timer, and progress is read from it.
 */
using MibeNo.CharacterActionsSystem;
using System;
using UnityEngine;

public class UniversalSimpleAction : CharacterActionBase, IInterruptableAction
{
    [SerializeField] private CharacterActions characterActions;
    [SerializeField] private ActionTimeState actionTimeState;

    public void Perform(Action actionToPerform, float duration)
    {
        characterActions.InterruptAllActions(this);
        actionTimeState.StartProgress(duration);
        actionToPerform?.Invoke();
    }

    public void Interrupt(object interruptionSource) => actionTimeState.Cancel();
    public bool IsInProgress() => actionTimeState.InProgress;
}
