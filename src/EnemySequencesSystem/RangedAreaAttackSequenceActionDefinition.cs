/*
 * Asset that builds a ranged area attack sequence action from the toolkit's ranged area attack,
 * its combat manager and its timed events queue.
 */
using UnityEngine;

namespace EnemySequencesSystem
{
    [CreateAssetMenu(menuName = "Content/Enemies/Action definitions/Ranged area attack")]
    public class RangedAreaAttackSequenceActionDefinition : EnemyActionDefinition
    {
        public override EnemySequenceAction CreateAction(CombatToolkit combatToolkit)
        {
            return new RangedAreaAttackSequenceAction(combatToolkit.RangedAreaAttackAction, combatToolkit.CombatManager, combatToolkit.RhythmContext.TimedEventsQueue);
        }
    }
}
