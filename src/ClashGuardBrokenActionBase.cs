/*
 * Base for a character action that plays a clash animation chosen by the subclass and marks itself
 * in progress. The action can always start, since its condition returns true. Perform with no
 * duration stays in progress until Finish or Interrupt is called. Perform with a duration starts a
 * timer that calls Finish. Interrupt also cancels that timer.
 */
using MibeNo.Animations;
using MibeNo.CharacterActionsSystem;
using UnityEngine;

public abstract class ClashGuardBrokenActionBase : CharacterActionBase, IInterruptableAction
{
    [SerializeField]
    private CharacterAnimations characterAnimations;
    [SerializeField]
    private CharacterActionsContext characterActionsContext;
    [SerializeField]
    private ActionTimeState actionTimeState;

    private CharacterActionBehaviour characterActionBehaviour;

    private bool inProgress;

    private void Awake()
    {
        // The condition always returns true, so Perform never refuses on availability.
        characterActionBehaviour = new CharacterActionBehaviour(() => true, this);
    }

    public void Perform()
    {
        characterActionBehaviour.Perform(() =>
        {
            inProgress = true;
            GetClashCounterOffenceAnimation(characterAnimations).Play();
        });
    }

    public void Perform(float duration)
    {
        characterActionBehaviour.Perform(() =>
        {
            inProgress = true;
            GetClashCounterOffenceAnimation(characterAnimations).Play();
            // Finish runs when the timer completes and ends the in-progress state.
            actionTimeState.StartProgress(duration, 0, Finish);
        });
    }

    public void Finish()
    {
        inProgress = false;
    }

    public void Interrupt(object interruptionSource)
    {
        inProgress = false;
        actionTimeState.Cancel();
    }

    public bool IsInProgress()
    {
        return inProgress;
    }
    protected abstract IAnimation GetClashCounterOffenceAnimation(CharacterAnimations characterAnimations);
}
