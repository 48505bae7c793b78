/*
 * Wraps a heavy attack that is first channeled and then released, so it can take part in the
 * character action system. Starting a channel passes through a gate requiring no high-priority
 * actions in progress, with an interrupt behaviour built over characterActions, whereas Release,
 * Cancel and Interrupt go straight to the heavy attack.
 */
using MibeNo.CharacterActionsSystem;
using UnityEngine;

public class ChanneledAttackAction : CharacterActionBase, IInterruptableAction, ITimedAction, IChainedAction
{
    [SerializeField] private CharacterActions characterActions = null!;
    [SerializeField] private CharacterActionsContext characterActionsContext = null!;
    [SerializeField] private PlayerHeavyAttack playerHeavyAttack = null!;

    private CharacterActionBehaviour characterAction = null!;

    /// <inheritdoc />
    public bool CanInterrupt => playerHeavyAttack.CanInterrupt;

    private void Awake()
    {
        characterAction = new CharacterActionBehaviour(() => characterActionsContext.NoHighPriorityActionsInProgress(), this);
        characterAction.SetInterruptBehaviour(new InterruptAllBehaviour(characterActions));
    }

    public void StartChannel(Vector2 direction, TimedEvent timedEvent)
    {
        characterAction.Perform(() => { playerHeavyAttack.StartChannel(direction, timedEvent); });
    }

    public bool CanStartChannel()
    {
        return characterAction.CanPerform();
    }

    public AttackResult Release(Vector2 direction, TimedEvent timedEvent)
    {
        return playerHeavyAttack.Release(direction, timedEvent);
    }

    public bool IsBeingChanneled()
    {
        return playerHeavyAttack.Prepared;
    }

    /// <inheritdoc />
    public bool CanRelease()
    {
        // Release is allowed only while a channel is being held.
        return IsBeingChanneled();
    }

    /// <inheritdoc />
    public void Cancel()
    {
        playerHeavyAttack.Cancel();
    }

    /// <inheritdoc />
    public bool IsInProgress()
    {
        // Counts both the channeling phase, while the attack is prepared, and the phase after
        // release, so the action stays busy until the heavy attack is no longer in progress.
        return playerHeavyAttack.Prepared || playerHeavyAttack.InProgress;
    }

    /// <inheritdoc />
    public void Interrupt(object interruptionSource)
    {
        playerHeavyAttack.Cancel();
    }
}
