/*
 * Scans for places around a target from which it can be attacked. EvaluateAttackingPositions casts
 * anglesCovered evenly spaced horizontal rays. Each ray's reach comes from a ground-layer raycast
 * or from a simulated straight character motion. The ray is then sampled inward from that reach in
 * stepSize steps, stopping once minDistance is reached. A sample is kept when it lies near the
 * NavMesh and a complete path leads from it to the target, and it is weighted by the inverse cost
 * of its NavMesh area.
 */
using System;
using System.Collections.Generic;
using MibeNo.MovementSystems;
using UnityEngine;
using UnityEngine.AI;

namespace EnemyAISystems
{
    public class OffensivePositionsEvaluator
    {
        private readonly LayerMask groundLayer;
        private readonly Func<CharacterMovementNew> getCharacterMovement;

        public OffensivePositionsEvaluator(LayerMask groundLayer, Func<CharacterMovementNew> getCharacterMovement)
        {
            this.groundLayer = groundLayer;
            this.getCharacterMovement = getCharacterMovement;
        }


        public Result EvaluateAttackingPositions(Vector3 attackedPosition, int anglesCovered, float maxDistance, float minDistance, float stepSize,
            float height, bool validatePaths, bool useCharacterCast)
        {
            var raysResults = new List<RayScanResult>(anglesCovered);

            for (int i = 0; i < anglesCovered; i++)
            {
                // Angles are spread evenly from 0 upward and never reach 360; for example,
                // anglesCovered 8 gives 0, 45, …, 315 degrees.
                var angle = (float)i / anglesCovered * 360;
                var rayScanResult = PerformRayScan(attackedPosition, angle, maxDistance, minDistance, stepSize, height, validatePaths, useCharacterCast);
                raysResults.Add(rayScanResult);
            }

            return new Result(raysResults);
        }

        private RayScanResult PerformRayScan(Vector3 attackedPosition, float angle, float maxDistance, float minDistance,
            float stepSize, float height, bool validatePaths, bool useCharacterCast)
        {
            // The ray origin is lifted by height, while the samples are placed from the unlifted
            // target position.
            var raycastStart = attackedPosition + (Vector3.up * height);
            var checkedPosition = attackedPosition;
            // Rotating forward about Y means angle 0 points along +Z and angle 90 along +X.
            var rayDirection = Quaternion.Euler(0, angle, 0) * Vector3.forward;

            float raycastDistance;
            if (useCharacterCast)
            {
                // The simulated motion starts half a unit out from the target along the ray and
                // advances one unit per step, with DontMoveIfInWall set.
                var simulateStraightMotion = getCharacterMovement().SimulateStraightMotion(attackedPosition + (rayDirection * 0.5f),
                    rayDirection, maxDistance,
                    new CharacterMovementNew.StraightMotionConfig()
                    {
                        DontMoveIfInWall = true,
                        DistancePerStep = 1,
                    });
                raycastDistance = Vector3.Distance(attackedPosition, simulateStraightMotion.Destination) + 0.5f;
            }
            else
            {
                Physics.Raycast(raycastStart, rayDirection, out var hit, maxDistance, groundLayer);
                // When nothing is hit, the full maxDistance is used as the reach.
                raycastDistance = hit.transform != null ? hit.distance : maxDistance;
            }

            var distanceAlongRay = raycastDistance;

            // Positions are added from the farthest sample to the nearest.
            List<OffensivePosition> scan = new();
            // Samples at or below minDistance are skipped; for example, a reach of 10, step 3 and
            // min 2 tests 10, 7 and 4.
            while (distanceAlongRay > minDistance)
            {
                var positionOnNavMesh = checkedPosition + (rayDirection * distanceAlongRay);

                // A sample only counts when the NavMesh lies within 0.1 units of it.
                NavMesh.SamplePosition(positionOnNavMesh, out var navMeshHit, 0.1f, NavMesh.AllAreas);

                if (navMeshHit.hit)
                {
                    var navMeshPath = new NavMeshPath();
                    // The path starts at the raw sample point rather than at the NavMesh point
                    // found by SamplePosition.
                    NavMesh.CalculatePath(positionOnNavMesh, attackedPosition, NavMesh.AllAreas, navMeshPath);
                    if (navMeshPath.status == NavMeshPathStatus.PathComplete)
                    {
                        // The hit mask is treated as a single area bit, and log2 recovers the
                        // area's index; for example, mask 8 gives index 3.
                        var pathAreaIndex = Mathf.RoundToInt(Mathf.Log(navMeshHit.mask, 2f));
                        var areaCost = NavMesh.GetAreaCost(pathAreaIndex);
                        // Cheaper areas weigh more; an area cost of 2 gives weight 0.5.
                        var weight = 1f / NavMesh.GetAreaCost(pathAreaIndex);
                        scan.Add(new OffensivePosition(positionOnNavMesh, weight, areaCost));
                    }
                }

                distanceAlongRay -= stepSize;
            }

            // RaycastDistance holds the reach that was used, which is maxDistance when no wall was
            // hit.
            return new RayScanResult(scan, new Ray(raycastStart, rayDirection), raycastDistance);
        }

        public class OffensivePosition
        {
            public Vector3 Position { get; }
            public float Weight { get; }
            public float AreaCost { get; }

            public OffensivePosition(Vector3 position, float weight, float areaCost)
            {
                Position = position;
                Weight = weight;
                AreaCost = areaCost;
            }
        }

        public class RayScanResult
        {
            public IReadOnlyList<OffensivePosition> Positions { get; }
            public Ray Ray { get; }
            public float RaycastDistance { get; }

            public RayScanResult(IReadOnlyList<OffensivePosition> validPositions, Ray ray, float raycastDistance)
            {
                Positions = validPositions;
                Ray = ray;
                RaycastDistance = raycastDistance;
            }
        }

        public class Result
        {
            public IReadOnlyList<RayScanResult> RayScansResults { get; }

            public Result(IReadOnlyList<RayScanResult> rayScansResults)
            {
                RayScansResults = rayScansResults;
            }
        }
    }
}
