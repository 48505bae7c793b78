using MibeNo.CharacterActionsSystem;
using MibeNo.Utility;
using UnityEngine;

/// <summary>
/// The player's posture broken by hits taken one after another: it always starts, interrupting
/// every other action, turns the player to face where the hits came from, pushes the player
/// away along the direction and holds a stagger pose for a while.
/// </summary>
public class PostureBreakAction : CharacterActionBase, IInterruptableAction
{
    [SerializeField] private CharacterActions characterActions;
    [SerializeField] private CharacterAnimations characterAnimations;
    [SerializeField] private CharacterMovement characterMovement;
    [SerializeField] private ActionTimeState actionTimeState;
    [SerializeField] private float duration = 0.5f;
    [SerializeField] private float pushForce = 6f;

    private CharacterActionBehaviour characterAction;

    private void Awake()
    {
        characterAction = new CharacterActionBehaviour(() => true, this);
        characterAction.SetInterruptBehaviour(new InterruptAllBehaviour(characterActions));
    }

    /// <summary>
    /// topDownDirection points from the attacker to the player.
    /// </summary>
    public void Perform(Vector2 topDownDirection)
    {
        characterAction.Perform(() =>
        {
            characterMovement.ForceStop();
            characterMovement.FaceDirection(-topDownDirection);
            characterMovement.AddForce(topDownDirection.normalized.TopDown2DTo3D() * pushForce);
            characterAnimations.StaggerPose.PlayWithDuration(duration);
            actionTimeState.StartProgress(duration, 0f, null);
        });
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
