/*
 * Timed, interruptable action that also reports whether it may interrupt.
 */
using MibeNo.CharacterActionsSystem;

public interface IChainedAction : ITimedAction, IInterruptableAction
{
    bool CanInterrupt { get; }
}
