/*
 * Asset-menu definition that builds a ranged sequence action around the toolkit's double shoot
 * attack. Its delegate converts the shot result into the combat manager's ranged result.
 */
using UnityEngine;


namespace EnemySequencesSystem
{
    [CreateAssetMenu(menuName = "Content/Enemies/Action definitions/Shoot double")]
    public class ShootAttackDoubleSequenceActionDefinition : EnemyActionDefinition
    {
        public override EnemySequenceAction CreateAction(CombatToolkit combatToolkit)
        {
            return new RangedAttackSequenceAction<EnemyShootAttackDoubleAction>(combatToolkit.ShootAttackDoubleAction,
                (attack, timedEvent, direction, playerPerformedInput,
                    attackResponse, time) =>
                {
                    // Passes playerPerformedInput on to Perform and ignores time. The result's
                    // last flag is true here, where the other shoot definitions pass false.
                    var shootResult = attack.Perform(direction, timedEvent, playerPerformedInput, attackResponse);
                    return new CombatManager.IRangedDestructibleAttack.AttackResult(attack.User.GetComponent<EnemyController>(),
                        shootResult.HitObstacle,
                        shootResult.HitExplosiveObstacle, shootResult.TargetHits, true);
                }, combatToolkit.CombatManager);
        }
    }
}
