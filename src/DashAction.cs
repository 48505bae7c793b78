/*
 * Exposes a dash as a character action that may start only when no high-priority actions are in
 * progress, using an interrupt behaviour over characterActions, and relays the dash's finish as
 * its own event.
 */
using System;
using DG.Tweening;
using MibeNo.CharacterActionsSystem;
using UnityEngine;

/// <summary>
/// Performs dash in given direction.
/// </summary>
public class DashAction : CharacterActionBase, ITimedAction
{
    [SerializeField] private CharacterActions characterActions = null!;
    [SerializeField] private CharacterActionsContext characterActionsContext = null!;
    [SerializeField] private Dash dash = null!;

    private CharacterActionBehaviour characterAction = null!;

    /// <summary>
    /// Event is called when dashing is finished.
    /// </summary>
    public Action? OnFinished { get; set; }

    private void Awake()
    {
        characterAction = new CharacterActionBehaviour(characterActionsContext.NoHighPriorityActionsInProgress, this);
        characterAction.SetInterruptBehaviour(new InterruptAllBehaviour(characterActions));
        // The handler reads OnFinished when the dash ends, so a subscriber assigned after Awake is
        // still notified; with none set, nothing happens.
        dash.OnFinished += () => OnFinished?.Invoke();
    }

    public void Perform(Vector2 topDownDirection, float maxRange)
    {
        characterAction.Perform(() => { dash.Perform(topDownDirection, maxRange); });
    }

    /// <inheritdoc />
    public bool IsInProgress()
    {
        return dash.InProgress;
    }
}
