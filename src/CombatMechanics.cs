/*
 * Chooses which attacking enemy a parry answers and moves both fighters so they end up close
 * enough for it. The enumerable overload tries attacks in target-priority order and stops at the
 * first enemy the per-enemy overload accepts. That overload rejects enemies that are too far away
 * or behind ground geometry. It then splits the gap between an enemy dash and a capped player
 * dash. On success it dashes both, applies knockbacks, clears hazards between them and turns the
 * player toward the enemy.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using MibeNo.MovementSystems;
using UnityEngine;

public class CombatMechanics
{
    #region Parry target re positioning
    /// <summary>
    /// Upper bound in world units on the player's share of the closing dash.
    /// </summary>
    private static float maxDistanceCoverableByPlayer = 1.5f;
    /// <summary>
    /// Enemies farther than this from the player are never matched.
    /// </summary>
    private static float distanceEligibleForParry = 5.5f;

    public static void ResolvePlayerParryPositioning<TAttack>(
        Vector2 parryDirection,
        IEnumerable<ITimeWindowParryableAttack<TAttack>> attacks,
        LayerMask groundLayer,
        LayerMask hazardsLayer,
        out EnemyController parryMatchedEnemy
    )
    {
        var combat = Singleton<GameplayManager>.GetInstance().CombatManager;
        var player = combat.Player.GetComponent<Player>();
        // Stays null when no attack passes.
        parryMatchedEnemy = null;

        // Ascending order, so attacks with lower CalculateTargetPriority values are tried first.
        var sortedEnemies = attacks
            .OrderBy(enemyAttack => player.Parry.ReachableTargetDetection.CalculateTargetPriority(enemyAttack.Owner.gameObject, parryDirection));

        foreach (var enemyAttack in sortedEnemies.ToList())
        {
            EnemyController enemy = enemyAttack.Owner;
            if (ResolvePlayerParryPositioning(player, enemy, enemyAttack, groundLayer, hazardsLayer))
            {
                parryMatchedEnemy = enemy;
                return;
            }
        }
    }

    public static bool ResolvePlayerParryPositioning<TAttack>(
        Player player,
        EnemyController enemy,
        ITimeWindowParryableAttack<TAttack> attack,
        LayerMask groundLayer,
        LayerMask hazardsLayer,
        float remainingDistancePlayerUsage = .7f)
    {
        var combat = Singleton<GameplayManager>.GetInstance().CombatManager;
        var playerPos = player.CharacterMovement.Position;
        var enemyPos = enemy.CharacterMovement.Position;
        var distanceVector = (enemy.CharacterMovement.Position - player.CharacterMovement.Position);
        var enemyToPlayerDirection = -distanceVector;
        var distance = distanceVector.magnitude;

        if (distance > distanceEligibleForParry)
        {
            return false;
        }

        // Line of sight runs from 1.25 units above the enemy to the player, over ground layers
        // with the hazard layers removed, so hazards don't block; they are destroyed on success
        // instead.
        if (Physics.Raycast(enemy.CharacterMovement.Position + Vector3.up * 1.25f,
            enemyToPlayerDirection.normalized,
            out var _, enemyToPlayerDirection.magnitude, groundLayer&~hazardsLayer))
        {
            return false;
        }

        // How far each character can actually travel toward the other, as reported by
        // SimulateStraightMotion; these values cap the shares below.
        var maxDistancePlayerCanCoverByMovingToEnemy = (player.CharacterMovement.SimulateStraightMotion(distanceVector, distance).Destination - player.CharacterMovement.Position).magnitude;
        var maxDistancePlayerCanCoverByMovingToEnemyNeeded = (enemy.CharacterMovement.SimulateStraightMotion(-distanceVector, distance).Destination - enemy.CharacterMovement.Position).magnitude;

        float distanceToCoverByEnemy = 0f;
        float distanceToCoverByPlayer = 0f;
		
        float totalDistanceToCover = distance - attack.MinDistanceFromTarget;
        // The local function reads totalDistanceToCover when it is called, so the clamp on the
        // next line applies to it.
        float GetRemainingDistance() => totalDistanceToCover - distanceToCoverByPlayer - distanceToCoverByEnemy;
        totalDistanceToCover = Mathf.Max(0f, totalDistanceToCover);

        // Split order: the enemy takes up to its preferred dash, the player takes
        // remainingDistancePlayerUsage of the rest, then the enemy and then the player absorb what
        // is left, each capped by its reach and the player also by 1.5. For a gap of 5, a minimum
        // distance of 1, a preferred dash of 2 and ample reach: enemy 2, player 1.4, enemy +0.6 to
        // 2.6, remaining 0, ending 1 unit apart.
        distanceToCoverByEnemy += Mathf.Min(GetRemainingDistance(), attack.PreferredDashDistanceWithTarget);

        // The part of the enemy's preferred dash that its reach couldn't cover; it later sets the
        // enemy's knockback.
        var leftOverDistanceByEnemy = distanceToCoverByEnemy - Mathf.Min(distanceToCoverByEnemy, maxDistancePlayerCanCoverByMovingToEnemyNeeded);
        distanceToCoverByEnemy = Mathf.Min(distanceToCoverByEnemy, maxDistancePlayerCanCoverByMovingToEnemyNeeded);

        distanceToCoverByPlayer += GetRemainingDistance() * remainingDistancePlayerUsage;
        distanceToCoverByPlayer = Mathf.Min(distanceToCoverByPlayer, maxDistancePlayerCanCoverByMovingToEnemy, maxDistanceCoverableByPlayer);

        distanceToCoverByEnemy += GetRemainingDistance();
        distanceToCoverByEnemy = Mathf.Min(distanceToCoverByEnemy, maxDistancePlayerCanCoverByMovingToEnemyNeeded);

        distanceToCoverByPlayer += GetRemainingDistance();
        distanceToCoverByPlayer = Mathf.Min(distanceToCoverByPlayer, maxDistancePlayerCanCoverByMovingToEnemy, maxDistanceCoverableByPlayer);

        // Up to 1 unit of uncovered gap is still accepted.
        var canParry = GetRemainingDistance() <= 1.0f;

        if (!canParry)
        {
            return false;
        }

        var playerStraightMoveResult = player.CharacterMovement.SimulateStraightMotion(distanceVector.normalized, distanceToCoverByPlayer);
        var enemyStraightMoveResult = enemy.CharacterMovement.SimulateStraightMotion(enemyToPlayerDirection.normalized, distanceToCoverByEnemy);

        // The start point is the player's position read before the DashTo call.
        combat.RegisterPlayerMovement(new CombatManager.WindowMovement(player.gameObject, player.CharacterMovement.Position, playerStraightMoveResult.Destination));
        player.InstantDash.DashTo(playerStraightMoveResult.Destination);
        enemy.InstantDash.DashTo(enemyStraightMoveResult.Destination);

        float knockbackForce = 5f;
        var enemyDistanceForForce = Mathf.Max(0, leftOverDistanceByEnemy);
        // The force toward the player is 10 per leftover unit, capped at 5: 0.3 leftover gives 3,
        // none gives 0.
        enemy.CharacterMovement.AddForce(enemyToPlayerDirection.normalized * Mathf.Min(knockbackForce, enemyDistanceForForce * 10f));
        // Uses the positions captured before the dashes, so the cleared segment is the original
        // gap.
        DestructibleObstaclesUtils.DestroyObstaclesBetweenPoints(playerPos, enemyPos, hazardsLayer, .5f);
        // Pushes the player away from the enemy with magnitude 3.
        player.GetComponent<IKnockbackable>()?.Knockback(-distanceVector.normalized * 3f);
        player.CharacterMovement.FacePosition(enemy.CharacterMovement.Position, true);
        return true;
    }
    #endregion

}
