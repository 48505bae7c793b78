/*
 * Declares an interruption behaviour that is given the character action causing the interruption.
 */
namespace MibeNo.CharacterActionsSystem
{
    public interface IInterruptBehaviour
    {
        public void Interrupt(ICharacterAction interruptionSource);
    }
}
