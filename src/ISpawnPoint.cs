/*
 * Declares a positioned spawn point taking an enemy list and a per-enemy configuration callback.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public interface ISpawnPoint
{
    Vector3 Position { get; }
    void Spawn(IReadOnlyList<EnemyController> enemies, Action<EnemyController> configureEnemyOnFinish);
}
