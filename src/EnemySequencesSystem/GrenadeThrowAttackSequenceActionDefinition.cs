/*
 * Asset that builds a grenade throw sequence action from the toolkit's grenade throw attack and
 * needs no other toolkit parts.
 */
using UnityEngine;

namespace EnemySequencesSystem
{
    [CreateAssetMenu(menuName = "Content/Enemies/Action definitions/Grenade throw attack")]
    public class GrenadeThrowAttackSequenceActionDefinition : EnemyActionDefinition
    {
        public override EnemySequenceAction CreateAction(CombatToolkit combatToolkit)
        {
            return new GrenadeThrowAttackSequenceAction(combatToolkit.GrenadeThrowAttackAction);
        }
    }
}
