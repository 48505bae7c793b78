using System;
using System.Collections.Generic;
using System.Linq;

namespace MibeNo.CharacterActionsSystem
{
    /// <summary>
    /// Interrupts the actions a function names, read anew on every interrupt; of those, only the
    /// ones in progress are interrupted, and never the action that starts.
    /// </summary>
    public class SimpleInterruptBehaviour : IInterruptBehaviour
    {
        private readonly Func<IEnumerable<IInterruptableAction>> getActionsToInterrupt;

        public SimpleInterruptBehaviour(Func<IEnumerable<IInterruptableAction>> getActionsToInterrupt)
        {
            this.getActionsToInterrupt = getActionsToInterrupt;
        }

        public void Interrupt(ICharacterAction interruptionSource)
        {
            // The list is copied first, so an interrupted action that changes the source list
            // does not break the loop.
            var actionsInProgress = getActionsToInterrupt()
                .Where(x => !CharacterActions.IsMissing(x) && !ReferenceEquals(x, interruptionSource) && x.IsInProgress())
                .ToList();

            foreach (var action in actionsInProgress)
            {
                action.Interrupt(interruptionSource);
            }
        }
    }
}
