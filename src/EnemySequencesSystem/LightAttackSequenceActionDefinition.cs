/*
 * Asset that builds a light attack sequence action from the toolkit's light attack combo, its
 * combat manager and its timed events queue.
 */
using UnityEngine;

namespace EnemySequencesSystem
{
    [CreateAssetMenu(menuName = "Content/Enemies/Action definitions/Light attack")]
    public class LightAttackSequenceActionDefinition : EnemyActionDefinition
    {
        public override EnemySequenceAction CreateAction(CombatToolkit combatToolkit)
        {
            return new LightAttackSequenceAction(combatToolkit.LightAttackComboAction, combatToolkit.CombatManager, combatToolkit.RhythmContext.TimedEventsQueue);
        }
    }
}
