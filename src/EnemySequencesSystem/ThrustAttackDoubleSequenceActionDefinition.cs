/*
 * Asset-menu definition that builds a ThrustAttackDoubleSequenceAction from the toolkit's double
 * thrust attack, combat manager and timed-event queue.
 */
using UnityEngine;

namespace EnemySequencesSystem
{
    [CreateAssetMenu(menuName = "Content/Enemies/Action definitions/Thrust attack double")]
    public class ThrustAttackDoubleSequenceActionDefinition : EnemyActionDefinition
    {
        public override EnemySequenceAction CreateAction(CombatToolkit combatToolkit)
        {
            return new ThrustAttackDoubleSequenceAction(combatToolkit.ThrustAttackDoubleAction, combatToolkit.CombatManager,
                combatToolkit.RhythmContext.TimedEventsQueue);
        }
    }
}
