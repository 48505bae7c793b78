using System;

namespace MibeNo.CharacterActionsSystem
{
    /// <summary>
    /// CharacterActionBehaviour for actions that produce a result: Perform hands back what the
    /// action produced, or the default (null for results that are classes) when it could not run.
    /// </summary>
    public class CharacterActionBehaviour<TResult>
    {
        private readonly CharacterActionBehaviour behaviour;

        public CharacterActionBehaviour(Func<bool> canPerform, ICharacterAction action)
        {
            behaviour = new CharacterActionBehaviour(canPerform, action);
        }

        public void SetInterruptBehaviour(IInterruptBehaviour interruptBehaviour)
        {
            behaviour.SetInterruptBehaviour(interruptBehaviour);
        }

        public bool CanPerform()
        {
            return behaviour.CanPerform();
        }

        public TResult Perform(Func<TResult> perform, bool ignoreActionStatus = false)
        {
            TResult result = default;
            behaviour.Perform(() => result = perform(), ignoreActionStatus);
            return result;
        }
    }
}
