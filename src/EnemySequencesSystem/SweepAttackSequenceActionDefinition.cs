/*
 * Asset-menu definition that builds a SweepAttackSequenceAction from the toolkit's sweep attack,
 * combat manager and timed-event queue.
 */
using UnityEngine;

namespace EnemySequencesSystem
{
    [CreateAssetMenu(menuName = "Content/Enemies/Action definitions/Sweep attack")]
    public class SweepAttackSequenceActionDefinition : EnemyActionDefinition
    {
        public override EnemySequenceAction CreateAction(CombatToolkit combatToolkit)
        {
            return new SweepAttackSequenceAction(combatToolkit.SweepAttackAction, combatToolkit.CombatManager,
                combatToolkit.RhythmContext.TimedEventsQueue);
        }
    }
}
