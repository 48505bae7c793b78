namespace MibeNo.CharacterActionsSystem
{
    /// <summary>
    /// Interrupts every action of the character that is in progress, except the action that
    /// starts.
    /// </summary>
    public class InterruptAllBehaviour : IInterruptBehaviour
    {
        private readonly CharacterActions characterActions;

        public InterruptAllBehaviour(CharacterActions characterActions)
        {
            this.characterActions = characterActions;
        }

        public void Interrupt(ICharacterAction interruptionSource)
        {
            characterActions.InterruptAllActions(interruptionSource);
        }
    }
}
