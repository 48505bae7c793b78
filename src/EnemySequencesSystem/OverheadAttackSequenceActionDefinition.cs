/*
 * Asset that builds a hold-style sequence action for the overhead attack, pairing it with the
 * enemy's character actions and the timed events queue.
 */
using UnityEngine;

namespace EnemySequencesSystem
{
    [CreateAssetMenu(menuName = "Content/Enemies/Action definitions/Overhead attack")]
    public class OverheadAttackSequenceActionDefinition : EnemyActionDefinition
    {
        public override EnemySequenceAction CreateAction(CombatToolkit combatToolkit)
        {
            // Searches for the character actions component under the enemy controller on every
            // call.
            return new HoldAttackSequenceAction<OverheadAttack>(combatToolkit.OverheadAttackAction, combatToolkit.EnemyController.GetComponentInChildren<MibeNo.CharacterActionsSystem.CharacterActions>(), combatToolkit.RhythmContext.TimedEventsQueue);
        }
    }
}
