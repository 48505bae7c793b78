/*
 * Extends a timed action with interruption by an arbitrary source object.
 */
namespace MibeNo.CharacterActionsSystem
{
    public interface IInterruptableAction : ITimedAction
    {
        public void Interrupt(object interruptionSource);
    }
}
