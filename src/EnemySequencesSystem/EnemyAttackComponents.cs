/*
 * Forwards each stage of an enemy attack (prepare, perform, beats, window closes and interrupts)
 * to every gathered enemy attack component, passing the timed event, response and time unchanged.
 */
using System.Collections.Generic;

namespace EnemySequencesSystem
{
    public class EnemyAttackComponents : AttackComponentsCollection<IEnemyAttackComponent>
    {
        public void OnPerform(IReadOnlyList<Entity> targets)
        {
            PerformOnAll(x => x.OnPerform(targets));
        }

        public void OnInterrupt()
        {
            PerformOnAll(x => x.OnInterrupt());
        }

        public void OnSequenceActionInterrupt()
        {
            PerformOnAll(x => x.OnSequenceActionInterrupt());
        }

        public void OnWindowClose(TimedEvent timedEvent)
        {
            PerformOnAll(x => x.OnWindowClose(timedEvent));
        }

        public void OnBeat(TimedEvent timedEvent)
        {
            PerformOnAll(x => x.OnBeat(timedEvent));
        }

        public void OnNextWindowClose(TimedEvent timedEvent, AttackResponse attackResponse, double time)
        {
            PerformOnAll(x => x.OnNextWindowClose(timedEvent, attackResponse, time));
        }

        public void OnPrepare(TimedEvent timedEvent)
        {
            // The component method is named Prepare, not OnPrepare, unlike the other forwards
            // here.
            PerformOnAll(x => x.Prepare(timedEvent));
        }
    }
}
