using MibeNo.CharacterActionsSystem;
using UnityEngine;

/// <summary>
/// The answer to a sweep: a parry with a jump block, which only a sweep attack accepts. Like the
/// parry, it is blocked only by high-priority actions and interrupts the rest.
/// </summary>
public class SweepParryAction : CharacterActionBase, IInterruptableAction
{
    [SerializeField] private CharacterActions characterActions;
    [SerializeField] private CharacterActionsContext characterActionsContext;
    [SerializeField] private Parry parry;

    private CharacterActionBehaviour characterAction;

    // The parry component is shared with the regular parry, so a parry counts as this action's only
    // while it is the last one performed and was started from here.
    private bool performing;
    private bool parryStarted;

    private void Awake()
    {
        characterAction = new CharacterActionBehaviour(characterActionsContext.NoHighPriorityActionsInProgress, this);
        characterAction.SetInterruptBehaviour(new InterruptAllBehaviour(characterActions));
        parry.OnPerform += OnParryPerformed;
    }

    private void OnDestroy()
    {
        if (parry != null)
        {
            parry.OnPerform -= OnParryPerformed;
        }
    }

    public bool CanPerform()
    {
        return characterAction.CanPerform();
    }

    public void Perform(Vector2 direction)
    {
        characterAction.Perform(() =>
        {
            performing = true;
            parry.Perform(direction, BlockType.Jump);
            performing = false;
        });
    }

    public bool IsInProgress()
    {
        return parryStarted && parry.IsInProgress();
    }

    private void OnParryPerformed(AttackResponse attackResponse)
    {
        parryStarted = performing;
    }

    public void Interrupt(object interruptionSource)
    {
        if (IsInProgress())
        {
            parry.Cancel();
        }
        parryStarted = false;
    }
}
