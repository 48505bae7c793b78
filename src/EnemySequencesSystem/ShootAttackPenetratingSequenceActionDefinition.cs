/*
 * Asset-menu definition that builds a ranged sequence action around the toolkit's penetrating
 * shoot attack and maps the shot result into the combat manager's ranged result.
 */
using UnityEngine;


namespace EnemySequencesSystem
{
    [CreateAssetMenu(menuName = "Content/Enemies/Action definitions/Shoot penetrating")]
    public class ShootAttackPenetratingSequenceActionDefinition : EnemyActionDefinition
    {
        public override EnemySequenceAction CreateAction(CombatToolkit combatToolkit)
        {
            return new RangedAttackSequenceAction<EnemyShootPenetratingAttackAction>(combatToolkit.ShootPenetratingAttack,
                (attack, timedEvent, direction, playerPerformedInput,
                    attackResponse, time) =>
                {
                    // Uses only direction, event and response; playerPerformedInput and time are
                    // dropped, and the result's last flag is false.
                    var shootResult = attack.Perform(direction, timedEvent, attackResponse);
                    return new CombatManager.IRangedDestructibleAttack.AttackResult(attack.User.GetComponent<EnemyController>(),
                        shootResult.HitObstacle,
                        shootResult.HitExplosiveObstacle, shootResult.TargetHits,  false);
                }, combatToolkit.CombatManager);
        }
    }
}
