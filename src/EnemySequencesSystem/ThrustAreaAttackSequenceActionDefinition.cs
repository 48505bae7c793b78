/*
 * Asset-menu definition that builds a ThrustAreaAttackSequenceAction from the toolkit's area
 * attack, combat manager and timed-event queue.
 */
using UnityEngine;

namespace EnemySequencesSystem
{
    [CreateAssetMenu(menuName = "Content/Enemies/Action definitions/Thrust area attack")]
    public class ThrustAreaAttackSequenceActionDefinition : EnemyActionDefinition
    {
        public override EnemySequenceAction CreateAction(CombatToolkit combatToolkit)
        {
            return new ThrustAreaAttackSequenceAction(combatToolkit.ThrustAreaAttackAction, combatToolkit.CombatManager,
                combatToolkit.RhythmContext.TimedEventsQueue);
        }
    }
}
