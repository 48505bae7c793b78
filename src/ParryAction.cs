using MibeNo.CharacterActionsSystem;
using UnityEngine;

/// <summary>
/// The player's parry as a character action: blocked only by high-priority actions, it
/// interrupts whatever else runs and then parries towards the direction with a light block.
/// </summary>
public class ParryAction : CharacterActionBase, IInterruptableAction
{
    [SerializeField] private CharacterActions characterActions;
    [SerializeField] private CharacterActionsContext characterActionsContext;
    [SerializeField] private Parry parry;

    private CharacterActionBehaviour characterAction;

    // The parry component is shared by the parry and the sweep parry, so a parry counts as this
    // action's only while it is the last one performed and was started from here.
    private bool performing;
    private bool parryStarted;

    private void Awake()
    {
        characterAction = new CharacterActionBehaviour(characterActionsContext.NoHighPriorityActionsInProgress, this);
        characterAction.SetInterruptBehaviour(new InterruptAllBehaviour(characterActions));
        parry.OnPerform += OnParryPerformed;
    }

    /// <summary>
    /// The block the parry is made with.
    /// </summary>
    protected virtual BlockType BlockType => BlockType.Light;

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
            parry.Perform(direction, BlockType);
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
