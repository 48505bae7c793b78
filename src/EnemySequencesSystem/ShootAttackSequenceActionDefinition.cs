/*
 * Asset-menu definition that builds a ranged sequence action around the toolkit's basic shoot
 * attack. Its delegate turns the shot result into the combat manager's ranged result.
 */
using UnityEngine;

namespace EnemySequencesSystem
{
    [CreateAssetMenu(menuName = "Content/Enemies/Action definitions/Shoot")]
    public class ShootAttackSequenceActionDefinition : EnemyActionDefinition
    {
        public override EnemySequenceAction CreateAction(CombatToolkit combatToolkit)
        {
            return new RangedAttackSequenceAction<EnemyShootAttackAction>(combatToolkit.ShootAttack,
                ((attack, timedEvent, direction, playerPerformedInput,
                    attackResponse, time) =>
                {
                    // playerPerformedInput and time are not forwarded. The enemy controller is
                    // looked up on the User on every shot.
                    var horizontalShooterResult = attack.Perform(direction, timedEvent, attackResponse);
                    return new CombatManager.IRangedDestructibleAttack.AttackResult(attack.User.GetComponent<EnemyController>(), horizontalShooterResult.HitObstacle,
                        horizontalShooterResult.HitExplosiveObstacle, horizontalShooterResult.TargetHits, false);
                }), combatToolkit.CombatManager);
        }
    }
}
