/*
 * Throwable object that can be highlighted, checked for activity, and thrown from a start position
 * at an enemy, at a gong, or in a direction; the enemy and direction throws return results
 * reporting stuns and kills.
 */
using UnityEngine;

public interface IThrowable
{
    Transform Transform { get; }

    int PickPriority { get; }


    bool IsActive();

    /// <summary>
    /// The crit multiplier is nullable, so a throw can carry no multiplier value at all.
    /// </summary>
    ThrowAtEnemyResult ThrowAtEnemy(Vector3 startPos, EnemyController targetEnemy, float? critMultiplier);

    void ThrowAtGong(Vector3 startPos, Gong gong);

    ThrowInDirectionResult ThrowInDirection(Vector3 startPos, Vector3 direction);

    void SetHighlighted(bool highlighted);


    public class ThrowAtEnemyResult
    {
        public bool Stunned { get; }

        public bool KilledAnyone { get; }

        public ThrowAtEnemyResult(bool stunned, bool killedAnyone)
        {
            Stunned = stunned;
            KilledAnyone = killedAnyone;
        }
    }

    public class ThrowInDirectionResult
    {
        public bool KilledAnyone { get; }

        public ThrowInDirectionResult(bool killedAnyone)
        {
            KilledAnyone = killedAnyone;
        }
    }
}
