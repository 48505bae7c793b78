/*
 * Asset that builds a double light attack sequence action from the toolkit's double light attack,
 * its combat manager and the rhythm context's timed events queue.
 */
using UnityEngine;

namespace EnemySequencesSystem
{
    [CreateAssetMenu(menuName = "Content/Enemies/Action definitions/Light attack double")]
    public class LightAttackDoubleSequenceActionDefinition : EnemyActionDefinition
    {
        public override EnemySequenceAction CreateAction(CombatToolkit combatToolkit)
        {
            return new LightAttackDoubleSequenceAction(combatToolkit.LightAttackDoubleAction, combatToolkit.CombatManager, combatToolkit.RhythmContext.TimedEventsQueue);
        }
    }
}
