/*
 * Exposes a beat dash as a character action that starts only while no other action is in progress,
 * handing the movement to the dash produced by dashCtr.
 */
using MibeNo.CharacterActionsSystem;
using UnityEngine;

public class BeatDashAction : CharacterActionBase, ITimedAction
{
    [SerializeField] private CharacterActions characterActions = null!;
    [SerializeField] private DashBeatActionCtr dashCtr = null!;

    private CharacterActionBehaviour characterAction = null!;

    /// <inheritdoc />
    public bool IsInProgress()
    {
        return Dash.IsInProgress();
    }

    private IBeatDash Dash => dashCtr.Result;

    private void Awake()
    {
        characterAction = new CharacterActionBehaviour(characterActions.NoActionInProgress, this);
    }

    public void Perform(Vector2 topDownDirection, bool onBeat)
    {
        // Awake must have run first, since the gate created there decides whether the dash is
        // started at all.
        characterAction.Perform(() => { Dash.Perform(topDownDirection, onBeat, false); });
    }

    public void CanPerform()
    {
        characterAction.CanPerform();
    }
}
