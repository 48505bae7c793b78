/*
 * Forwards an attack's perform call, with its targets, and its interrupt call to every gathered
 * life-cycle component.
 */
using System.Collections.Generic;

namespace EnemySequencesSystem
{
    public class AttackLifeCycleComponents : AttackComponentsCollection<IAttackLifeCycleComponent>
    {
        public void OnPerform(IReadOnlyList<Entity> targets)
        {
            PerformOnAll(x => x.OnPerform(targets));
        }

        public void OnInterrupt()
        {
            PerformOnAll(x => x.OnInterrupt());
        }
    }
}
