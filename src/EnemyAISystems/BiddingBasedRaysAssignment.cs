/*
 * Assigns enemies to free scan rays around the player through repeated greedy auctions. Each
 * round, every unassigned enemy bids on every ray that is not occupied and holds at least one
 * position. The single highest bid wins, and that ray and that enemy leave the auction before the
 * next round. A bid favours rays that point close to the enemy's ideal direction, scaled by the
 * weight that the caller's getBestRayPosition callback returns.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Utility;
using MibeNo.MovementSystems;

namespace EnemyAISystems
{
    public class BiddingBasedRaysAssignment
    {
        private readonly Player player;

        public BiddingBasedRaysAssignment(Player player)
        {
            this.player = player;
        }

        public Dictionary<EnemyController, OffensivePositionsEvaluator.RayScanResult> Assign
            (OffensivePositionsEvaluator.Result offensivePositionEvaluationResult,
            IReadOnlyList<EnemyController> enemiesToAssign, IReadOnlyList<OffensivePositionsEvaluator.RayScanResult> occupiedRays,
            Dictionary<EnemyController, float> enemiesPreferredAngles,
            Func<OffensivePositionsEvaluator.RayScanResult, EnemyController, (OffensivePositionsEvaluator.OffensivePosition, float)> getBestRayPosition)
        {
            var result = new Dictionary<EnemyController, OffensivePositionsEvaluator.RayScanResult>();
            // These are working copies: occupied rays grow and unassigned enemies shrink as rounds
            // are won, and the caller's collections are left untouched.
            var occupiedRaysSet = new HashSet<OffensivePositionsEvaluator.RayScanResult>(occupiedRays);
            var unassignedEnemiesSet = new HashSet<EnemyController>(enemiesToAssign);

            while (unassignedEnemiesSet.Count > 0)
            {
                // Bids are rebuilt every round, because the free rays and the unassigned enemies
                // change after each win.
                var bids = new Dictionary<(OffensivePositionsEvaluator.RayScanResult, EnemyController), float>();

                foreach (var rayScanResult in offensivePositionEvaluationResult.RayScansResults)
                {
                    if (occupiedRaysSet.Contains(rayScanResult))
                        continue;

                    if (rayScanResult.Positions.Count == 0)
                        continue;

                    var leftNeighbour = offensivePositionEvaluationResult.RayScansResults.GetPreviousItemLooped(rayScanResult);
                    var rightNeighbour = offensivePositionEvaluationResult.RayScansResults.GetNextItemLooped(rayScanResult);

                    foreach (var enemyController in unassignedEnemiesSet)
                    {
                        var enemyTargetDirection = enemyController.transform.position - player.transform.position;

                        Vector3 idealDirection;
                        // An enemy with no preferred angle takes its current bearing from the
                        // player as its ideal direction.
                        if (!enemiesPreferredAngles.ContainsKey(enemyController))
                        {
                            var direction = enemyController.transform.position - player.transform.position;
                            idealDirection = direction.normalized;
                        }
                        else
                        {
                            // The preferred angle rotates Vector3.right about Y by its negation;
                            // for example, 90 gives Euler(0,-90,0) * right = +Z.
                            idealDirection = Quaternion.Euler(0, -enemiesPreferredAngles[enemyController], 0) * Vector3.right;
                        }

                        var bestRayPositionTuple = getBestRayPosition(rayScanResult, enemyController);
                        var bestOffensivePositionWeight = bestRayPositionTuple.Item2;
                        // A ray aimed exactly along the ideal direction scores 180 and the
                        // opposite ray scores 0; for example, a 30° miss with weight 0.5 bids 150
                        // * 0.5 = 75.
                        var value = 180f - Vector3.Angle(idealDirection, rayScanResult.Ray.direction);
                        value *= bestOffensivePositionWeight;

                        bids.Add((rayScanResult, enemyController), value);
                    }
                }

                var winningBidKey = bids.MaxBy(x => x.Value).Key;
                var winningBidRay = winningBidKey.Item1;
                var winningBidEnemyController = winningBidKey.Item2;
                // A null winning ray ends the auction, so any enemies still unassigned get no
                // entry in the result.
                if (winningBidRay == null)
                {
                    break;
                }

                // Each round either assigns one enemy or stops, so the loop runs at most once per
                // enemy, and each ray is won at most once.
                occupiedRaysSet.Add(winningBidRay);
                result.Add(winningBidEnemyController, winningBidRay);
                unassignedEnemiesSet.Remove(winningBidEnemyController);
            }

            return result;
        }
    }
}
