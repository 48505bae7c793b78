/*
 * Binds EnemyShootAttackImpl into the EnemyAttack base and exposes its shot through Perform, which
 * passes direction, timed event and finish callback through unchanged. The nested AttackResult is
 * a read-only record of hit targets, struck destructible or explosive obstacle and whether damage
 * was dealt.
 */
using System.Collections.Generic;
using MibeNo.CharacterActionsSystem;
using UnityEngine;

/// <summary>
/// The base is typed with the global AttackResult, while Perform returns the nested
/// EnemyShootAttack.AttackResult, a separate type.
/// </summary>
public class EnemyShootAttack : EnemyAttack<EnemyShootAttackImpl, global::AttackResult>
{
    public EnemyShootAttack.AttackResult Perform(Vector2 direction, TimedEvent timedEvent, System.Action onFinished)
    {
        return Attack.Perform(direction, timedEvent, onFinished);
    }

    public class AttackResult
    {
        public IReadOnlyList<TargetHit> TargetHits { get; }
        public DestructibleBehaviour HitObstacle { get; }
        public ExplosiveBehaviour HitExplosiveObstacle { get; }
        public bool DealDamage { get; }

        public AttackResult(
            IReadOnlyList<TargetHit> targetHits,
            DestructibleBehaviour hitObstacle,
            ExplosiveBehaviour hitExplosiveObstacle,
            bool dealDamage
        )
        {
            TargetHits = targetHits;
            HitObstacle = hitObstacle;
            HitExplosiveObstacle = hitExplosiveObstacle;
            DealDamage = dealDamage;
        }
    }
}
