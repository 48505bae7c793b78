using MibeNo.CharacterActionsSystem;
using UnityEngine;

/// <summary>
/// The ready pose the player takes before a quick-time sequence. It always starts, interrupting
/// every other action, and holds for the given time unless interrupted first.
/// </summary>
public class QteGetReadyAction : CharacterActionBase, IInterruptableAction
{
    [SerializeField] private CharacterActions characterActions;
    [SerializeField] private CharacterAnimations characterAnimations;
    [SerializeField] private CharacterMovement characterMovement;
    [SerializeField] private ActionTimeState actionTimeState;

    private CharacterActionBehaviour characterAction;

    private void Awake()
    {
        characterAction = new CharacterActionBehaviour(() => true, this);
        characterAction.SetInterruptBehaviour(new InterruptAllBehaviour(characterActions));
    }

    /// <summary>
    /// The pose animation is stretched to last the whole duration, in seconds.
    /// </summary>
    public void Perform(float duration)
    {
        characterAction.Perform(() =>
        {
            characterMovement.ForceStop();
            characterAnimations.QteGetReady.PlayWithDuration(duration);
            actionTimeState.StartProgress(duration, 0f, null);
        });
    }

    public void Interrupt()
    {
        Interrupt(null);
    }

    public void Interrupt(object interruptionSource)
    {
        actionTimeState.Cancel();
    }

    public bool IsInProgress()
    {
        return actionTimeState.InProgress;
    }
}
