using System.Collections.Generic;
using System.Linq;
using MibeNo.Utility;
using UnityEngine;

namespace EnemyAISystems
{
    public static class Utility
    {
        /// <summary>
        /// Returns each enemy's angle in degrees around target, measured counter-clockwise from +X
        /// in the range -180 to 180, pushed apart toward at least minAngle.
        /// </summary>
        public static Dictionary<EnemyController, float> CalculateSpacedOutAngles(List<EnemyController> enemies, Transform target,
            float minAngle)
        {
            // Calculate initial angles for each enemy relative to the target
            List<(EnemyController Enemy, float Angle)> enemyAngles = new List<(EnemyController Enemy, float Angle)>();

            foreach (var enemy in enemies)
            {
                Vector2 toEnemy = enemy.transform.position.TopDown3DTo2D() - target.position.TopDown3DTo2D();
                float angle = Vector2.SignedAngle(Vector2.right, toEnemy);
                enemyAngles.Add((enemy, angle));
            }

            // Sort enemies by their initial angles
            enemyAngles = enemyAngles.OrderBy(x => x.Angle).ToList();

            float[] correctionAngles = new float[enemyAngles.Count];

            // The gap is capped so that n enemies can always fit around the circle; for example, 6
            // enemies with a minAngle of 90 use 60.
            float effectiveMinAngle = Mathf.Min(360f / enemies.Count, minAngle);

            // Calculate adjustments to ensure minimum angular distance
            for (int i = 0; i < enemyAngles.Count; i++)
            {
                // The last enemy wraps to the first, so the gap across the -180/180 seam is also
                // checked; that gap goes round the circle, a full turn when all angles are equal.
                int nextIndex = (i + 1) % enemyAngles.Count;

                float currentAngularDistance = enemyAngles[nextIndex].Angle - enemyAngles[i].Angle;
                if (nextIndex == 0) currentAngularDistance += 360f;

                // Each gap that is too small is split by moving the pair apart; a single pass
                // means corrections from neighbouring gaps can add up or partly cancel.
                float angleAdjustmentNeeded = Mathf.Max(0, effectiveMinAngle - currentAngularDistance);

                correctionAngles[i] -= angleAdjustmentNeeded;
                correctionAngles[nextIndex] += angleAdjustmentNeeded;
            }

            var preferredAngles = new Dictionary<EnemyController, float>(enemyAngles.Count);
            for (int i = 0; i < enemyAngles.Count; i++)
            {
                preferredAngles.Add(enemyAngles[i].Enemy, enemyAngles[i].Angle + correctionAngles[i]);
            }

            return preferredAngles;
        }

        /// <summary>
        /// Unhandled aggression levels throw rather than returning a default.
        /// </summary>
        public static float GetEnemyAttackDesire(EnemyController enemyController)
        {
            return enemyController.AI.AggressionLevel switch
            {
                AggressionLevel.LongDistance => 5,
                AggressionLevel.StandStill => 5,
                AggressionLevel.CloseDistance => 15,
                AggressionLevel.MediumDistance => 5,
                _ => throw new System.NotImplementedException()
            };
        }
    }
}
