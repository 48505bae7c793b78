/*
 * Keychain modifier that, while applied, registers a configuration callback with the enemy
 * spawner. The callback makes each enemy it configures drop at least a minimum number of
 * throwables on death.
 */
using UnityEngine;

public class EnemiesExtraDropKeychain : Keychain {
    [SerializeField] private int minimumDroppedItems = 1;

    [Tooltip("Used in case enemy doesn't have any throwables specified")]
    [SerializeField] private Throwable fallbackThrowable;

    public override void Apply(GameplayManager gameplayManager) {
        gameplayManager.EnemySpawner.RegisterConfigAction(ConfigEnemy);
    }

    public override void Unapply(GameplayManager gameplayManager) {
        gameplayManager.EnemySpawner.UnregisterConfigAction(ConfigEnemy);
    }

    private void ConfigEnemy(EnemyController enemy) {
        var enemyEntity = enemy.EnemyEntityBehaviour;
        // An enemy with an empty throwable pool gets the fallback as its only drop. With no
        // fallback set, the pool stays empty.
        if (enemyEntity.ThrowablesPool.Count == 0 && fallbackThrowable != null) {
            enemyEntity.SetThrowablesDroppedOnDeathPool(new[] { fallbackThrowable });
        }

        // Takes the larger of the initial drop count and the minimum, so it never lowers a count.
        // For example, an initial count of 0 with a minimum of 1 gives 1.
        enemyEntity.SetThrowablesCountDroppedOnDeath(
            Mathf.Max(enemyEntity.InitialThrowablesCountDroppedOnDeath, minimumDroppedItems));
    }
}
