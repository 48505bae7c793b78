/*
 * Base for spawn points. Position defaults to this object's transform position.
 */
using System.Collections.Generic;
using UnityEngine;

public abstract class SpawnPoint : MonoBehaviour, ISpawnPoint
{
    public abstract void Spawn(IReadOnlyList<EnemyController> enemies, System.Action<EnemyController> configureEnemyOnFinish);

    public virtual Vector3 Position => this.transform.position;
}
