using MibeNo.CharacterActionsSystem;
using UnityEngine;

/// <summary>
/// The player's beat dash as a character action: blocked only by high-priority actions, it
/// interrupts whatever else runs. A dash that uses a charge needs one left.
/// </summary>
public class PlayerDashAction : CharacterActionBase, ITimedAction
{
    [SerializeField] private CharacterActions characterActions;
    [SerializeField] private CharacterActionsContext characterActionsContext;
    [SerializeField] private PlayerDash playerDash;

    private CharacterActionBehaviour characterAction;

    private void Awake()
    {
        characterAction = new CharacterActionBehaviour(characterActionsContext.NoHighPriorityActionsInProgress, this);
        characterAction.SetInterruptBehaviour(new InterruptAllBehaviour(characterActions));
    }

    public bool CanPerform(bool chargeRequired)
    {
        return characterAction.CanPerform() && playerDash.CanPerform(chargeRequired);
    }

    /// <summary>
    /// A zero direction dashes the way the player faces.
    /// </summary>
    public void Perform(Vector2 topDownDirection, bool useCharge = false, bool useClashDodgeAnimation = false)
    {
        characterAction.Perform(() => playerDash.Perform(topDownDirection, useCharge, useClashDodgeAnimation));
    }

    public bool IsInProgress()
    {
        return playerDash.IsInProgress();
    }
}
