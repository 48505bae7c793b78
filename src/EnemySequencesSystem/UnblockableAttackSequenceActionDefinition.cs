/*
 * Asset for the thrust attack step. Each call builds a new ThrustAttackSequenceAction from the
 * toolkit's thrust action, combat manager and timed-event queue.
 */
using UnityEngine;

namespace EnemySequencesSystem
{
	[CreateAssetMenu(menuName = SOMenuName + "ThrustAttack")]
	public class UnblockableAttackSequenceActionDefinition : EnemyActionDefinition
	{
		public override EnemySequenceAction CreateAction(CombatToolkit combatToolkit)
		{
			return new ThrustAttackSequenceAction(combatToolkit.ThrustAttackAction, combatToolkit.CombatManager, combatToolkit.RhythmContext.TimedEventsQueue);
		}
	}
}
