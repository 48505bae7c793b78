/// <summary>
/// Declares spawning an enemy from a prefab and returning the resulting controller.
/// </summary>
public interface IEnemySpawner
{
    EnemyController Spawn(EnemyController enemyPrefab);
}
