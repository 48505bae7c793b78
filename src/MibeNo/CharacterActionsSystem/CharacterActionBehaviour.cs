using System;

namespace MibeNo.CharacterActionsSystem
{
    /// <summary>
    /// The gate every character action goes through: the action runs only while its condition
    /// allows it, and starting it first interrupts the actions named by its interrupt behaviour.
    /// Without an interrupt behaviour nothing else is interrupted.
    /// </summary>
    public class CharacterActionBehaviour
    {
        private readonly Func<bool> canPerform;
        private readonly ICharacterAction action;
        private IInterruptBehaviour interruptBehaviour;

        public CharacterActionBehaviour(Func<bool> canPerform, ICharacterAction action)
        {
            this.canPerform = canPerform ?? throw new ArgumentNullException(nameof(canPerform));
            this.action = action;
        }

        public void SetInterruptBehaviour(IInterruptBehaviour interruptBehaviour)
        {
            this.interruptBehaviour = interruptBehaviour;
        }

        public bool CanPerform()
        {
            return canPerform();
        }

        /// <summary>
        /// Runs perform when the condition allows it, after interrupting the other actions, and
        /// tells whether it ran. ignoreActionStatus skips the condition, for callers that have
        /// already decided the action happens whatever else the character is doing; the other
        /// actions are still interrupted.
        /// </summary>
        public bool Perform(Action perform, bool ignoreActionStatus = false)
        {
            if (!ignoreActionStatus && !CanPerform())
            {
                return false;
            }

            interruptBehaviour?.Interrupt(action);
            perform();
            return true;
        }
    }
}
