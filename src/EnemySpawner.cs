/*
 * Creates enemies as children of this spawner's transform. Each new instance gets a copy of the
 * spawner's dependency values and an initialised UI. The registered config actions then run on it
 * in the order they were added, and OnEnemySpawned is raised last. Spawned enemies are found only
 * by searching child objects for EnemyController, and both the query and the clear-out work that
 * way.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class EnemySpawner : MonoBehaviour, IEnemySpawner
{
    [SerializeField] private EnemyExternalDependencies dependencies;
    public event Action<EnemyController> OnEnemySpawned;

    private List<Action<EnemyController>> enemyConfigActions = new();
    public void RegisterConfigAction(Action<EnemyController> configAction)
    {
        enemyConfigActions.Add(configAction);
    }

    public void UnregisterConfigAction(Action<EnemyController> configAction)
    {
        // Remove drops only the first matching delegate, so an action registered twice still runs
        // once after a single unregister.
        enemyConfigActions.Remove(configAction);
    }

    public EnemyController Spawn(EnemyController enemyPrefab)
    {
        var instance = Instantiate(enemyPrefab, Vector3.zero, Quaternion.identity, transform);
        // The JSON round trip overwrites the serialized fields of the instance's own
        // EnemyExternalDependencies with the spawner's values. The prefab must carry that
        // component.
        JsonUtility.FromJsonOverwrite(JsonUtility.ToJson(dependencies), instance.GetComponent<EnemyExternalDependencies>());

        instance.UI.Init(instance.Entity);
        
        foreach (var action in enemyConfigActions)
        {
            action.Invoke(instance);
        }
        
        OnEnemySpawned?.Invoke(instance);

        return instance;
    }

    public void DestroySpawnedEnemies()
    {
        var controllers = GetComponentsInChildren<EnemyController>();
        foreach (var controller in controllers)
        {
            // Destroy only takes effect at the end of the frame. Deactivating first hides the
            // enemy at once, and it also drops the enemy from later GetComponentsInChildren calls,
            // which skip inactive objects by default.
            controller.gameObject.SetActive(false);
            Destroy(controller.gameObject);
        }
    }

    public IReadOnlyList<EnemyController> GetSpawnedEnemies()
    {
        return GetComponentsInChildren<EnemyController>();
    }
}
