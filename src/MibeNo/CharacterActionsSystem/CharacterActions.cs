using System;
using System.Collections.Generic;
using System.Linq;
using Assets.IUnified;
using UnityEngine;

namespace MibeNo.CharacterActionsSystem
{
    /// <summary>
    /// The actions of one character, as set up in the inspector. Timed actions report whether they
    /// are in progress; interruptable actions are timed actions that another action can stop. This
    /// answers which actions are in progress and interrupts them, reporting every interrupt.
    /// </summary>
    public class CharacterActions : MonoBehaviour
    {
        [SerializeField] private TimedActionCtr[] timedActions;
        [SerializeField] private InterruptableActionCtr[] interruptableActions;

        private List<ITimedAction> timedActionsList;
        private List<IInterruptableAction> interruptableActionsList;

        /// <summary>
        /// Raised after every InterruptAllActions with the source (null when none was given) and
        /// the actions that were in progress and got interrupted, which may be none.
        /// </summary>
        public event Action<ICharacterAction, IReadOnlyList<ICharacterAction>> OnInterrupt;

        /// <summary>
        /// Every timed action of the character, interruptable ones included; destroyed ones are
        /// dropped.
        /// </summary>
        public List<ITimedAction> TimedActions
        {
            get
            {
                Collect();
                timedActionsList.RemoveAll(IsMissing);
                return timedActionsList;
            }
        }

        public IReadOnlyList<IInterruptableAction> InterruptableActions
        {
            get
            {
                Collect();
                interruptableActionsList.RemoveAll(IsMissing);
                return interruptableActionsList;
            }
        }

        public IReadOnlyList<ITimedAction> GetActionsInProgress()
        {
            return TimedActions.Where(x => x.IsInProgress()).ToList();
        }

        public bool AnyActionInProgress()
        {
            return TimedActions.Any(x => x.IsInProgress());
        }

        public bool NoActionInProgress()
        {
            return !AnyActionInProgress();
        }

        /// <summary>
        /// Interrupts every interruptable action in progress except the source itself, then raises
        /// OnInterrupt with the ones interrupted.
        /// </summary>
        public void InterruptAllActions(ICharacterAction interruptionSource = null)
        {
            // Picked before any is interrupted, so an interrupt that starts or ends another
            // action does not change who is interrupted now.
            var interrupted = InterruptableActions
                .Where(x => !ReferenceEquals(x, interruptionSource) && x.IsInProgress())
                .ToList();

            foreach (var action in interrupted)
            {
                action.Interrupt(interruptionSource);
            }

            OnInterrupt?.Invoke(interruptionSource, interrupted);
        }

        /// <summary>
        /// True for an empty slot and for an action whose component was destroyed.
        /// </summary>
        internal static bool IsMissing(ICharacterAction action)
        {
            return action == null || (action is UnityEngine.Object unityObject && unityObject == null);
        }

        /// <summary>
        /// The containers are read once, on first use.
        /// </summary>
        private void Collect()
        {
            if (timedActionsList != null)
            {
                return;
            }

            interruptableActionsList = (interruptableActions ?? Array.Empty<InterruptableActionCtr>())
                .Select(x => x?.Result)
                .Where(x => !IsMissing(x))
                .Distinct()
                .ToList();

            // An interruptable action is timed as well, so it counts for progress even when it is
            // listed only among the interruptable ones.
            timedActionsList = (timedActions ?? Array.Empty<TimedActionCtr>())
                .Select(x => x?.Result)
                .Where(x => !IsMissing(x))
                .Concat(interruptableActionsList)
                .Distinct()
                .ToList();
        }

        [Serializable]
        private class TimedActionCtr : IUnifiedContainer<ITimedAction> { }

        [Serializable]
        private class InterruptableActionCtr : IUnifiedContainer<IInterruptableAction> { }
    }
}
