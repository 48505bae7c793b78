/*
 * Asset, listed under the grab attack menu path, that builds a hold-style sequence action from the
 * toolkit's grab attack.
 */
using UnityEngine;

namespace EnemySequencesSystem
{
    [CreateAssetMenu(menuName = "Content/Enemies/Action definitions/Grab attack")]
    public class GrabAttackSequenceActionDefinition : EnemyActionDefinition
    {
        public override EnemySequenceAction CreateAction(CombatToolkit combatToolkit)
        {
            // Looks up the character actions component under the enemy controller again on each
            // call.
            return new HoldAttackSequenceAction<GrabAttack>(combatToolkit.GrabAttackAction, combatToolkit.EnemyController.GetComponentInChildren<MibeNo.CharacterActionsSystem.CharacterActions>(), combatToolkit.RhythmContext.TimedEventsQueue);
        }
    }
}
