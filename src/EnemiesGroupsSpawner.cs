/*
 * Runs an arena's enemy waves by spawning the groups of a Config one after another, choosing spawn
 * points by their distance from the player and from living enemies. Prepare builds a
 * SimpleSpawnPoint under every transform below spawnPointsParent. Activate subscribes UpdateState
 * to the arena spawn event, which then spawns the first group and later groups whose spawn
 * condition the surviving enemies meet. When the last group is current and none survive,
 * UpdateState deactivates the spawner and raises OnAllSpawnedEnemiesKilled. PrespawnGroup can
 * place group 0 before combat; Update wakes those enemies once combat is in progress.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MibeNo.Audio;
using UnityEngine;
using Utility;
using Utility.Events;
using MibeNo.MovementSystems;
using Random = UnityEngine.Random;

public class EnemiesGroupsSpawner : MonoBehaviour
{
    [SerializeField]
    CombatManager combatManager;

    [SerializeField]
    EnemySpawner enemySpawner;

    [SerializeField]
    Transform spawnPointsParent;

    [SerializeField]
    ParticleSystem spawnProgressParticlesPrefab;

    [SerializeField]
    ParticleSystem spawnFinishedParticlesPrefab;

    [SerializeField]
    VoidEvent arenaSpawnEvent;

    [SerializeField]
    SoundEffect groupSpawnSound;

    [Header("Configuration")]
    [SerializeField]
    Config config;

    [SerializeField]
    SpawnPoint[] spawnPoints;

    [SerializeField]
    SimpleSpawnPoint[] simpleSpawnPoints;

    /// <summary>
    /// -1 means no group has spawned yet, so CurrentGroup is null and NextGroup is group 0;
    /// SpawnNextGroup increments it before spawning.
    /// </summary>
    int currentGroupIndex = -1;
    bool active;

    /// <summary>
    /// Set by PrespawnGroup and cleared by Deactivate and Restart; while it is set, Activate called
    /// with the same Config keeps group 0 as current instead of resetting the index.
    /// </summary>
    bool prespawned;
    /// <summary>
    /// Makes Update wake the prespawned enemies only once.
    /// </summary>
    bool prespawnedActivated;

    /// <summary>
    /// Enemies leave this list when their Entity dies; it holds survivors of every spawned group,
    /// not only the current one, and feeds spawn conditions, music mode and spawn point scoring.
    /// </summary>
    List<EnemyController> spawnedAliveEnemies = new();
    /// <summary>
    /// Enemies leave this list only when their GameObject is destroyed, so an enemy that has died
    /// stays here until then.
    /// </summary>
    List<EnemyController> spawnedEnemies = new();

    public Action OnAllSpawnedEnemiesKilled { get; set; }
    public event Action<EnemyController> OnEnemySpawned;

    public IReadOnlyList<EnemyController> SpawnedEnemies => spawnedEnemies;
    public IReadOnlyList<SpawnPoint> SpawnPoints => spawnPoints;
    IReadOnlyList<LevelConfig.EnemiesGroup> Groups => config.Groups;

    LevelConfig.EnemiesGroup CurrentGroup =>
        currentGroupIndex != -1 ? Groups[currentGroupIndex] : null;

    LevelConfig.EnemiesGroup NextGroup =>
        currentGroupIndex + 1 < Groups.Count ? Groups[currentGroupIndex + 1] : null;

    /// <summary>
    /// Enumerable.Last throws on an empty list, so UpdateState needs a config with at least one
    /// group.
    /// </summary>
    LevelConfig.EnemiesGroup LastGroup => Groups.Last();

    [Serializable]
    public class Config
    {
        [field: SerializeField]
        public List<LevelConfig.EnemiesGroup> Groups { get; private set; }

        public Config(List<LevelConfig.EnemiesGroup> groups)
        {
            Groups = groups;
        }
    }

    void Update()
    {
        // Only a prespawned group 0 qualifies; SpawnGroup skipped EnterCombat and EnableMovement
        // for it, so they are applied here once combat starts.
        if (currentGroupIndex == 0 && prespawned && !prespawnedActivated && combatManager.CombatInProgress)
        {
            foreach (var enemyController in spawnedEnemies)
            {
                enemyController.EnterCombat();
                enemyController.EnableMovement();
            }
            prespawnedActivated = true;
        }
    }

    void OnDestroy()
    {
        if (arenaSpawnEvent != null)
        {
            arenaSpawnEvent.OnEventRaised -= UpdateState;
        }
    }

    void OnDrawGizmos()
    {
        Gizmos.color = Color.magenta;
        foreach (var spawnPosition in GetTransformsForSpawnpoints())
        {
            DebugExtension.DrawCircle(spawnPosition.transform.position, Gizmos.color, 0.2f);
        }

        if (Application.isPlaying && combatManager != null && spawnPoints != null)
        {
            // The white circle marks the current top-priority spawn point; it needs the combat
            // manager for the player position.
            DebugExtension.DrawCircle(GetSpawnPointsPrioritized().First().Position, Color.white, 0.25f);
        }
    }

    void CreateSpawnPoints()
    {
        if (simpleSpawnPoints != null)
        {
            foreach (var spawnPoint in simpleSpawnPoints)
            {
                spawnPoint.gameObject.SetActive(false);
                // This destroys only the SimpleSpawnPoint component; its GameObject is left
                // disabled.
                Destroy(spawnPoint);
            }
        }

        simpleSpawnPoints = new SimpleSpawnPoint[] { };
        simpleSpawnPoints = GetTransformsForSpawnpoints().Select(CreateSpawnpointAtTransform).ToArray();
        // Generated points replace any spawn points assigned in the inspector.
        spawnPoints = simpleSpawnPoints.ToArray();
    }

    public SimpleSpawnPoint CreateSpawnpointAtTransform(Transform transform)
    {
        var simpleSpawnPointMono = new GameObject("TransformSpawnPoint").AddComponent<SimpleSpawnPoint>();
        simpleSpawnPointMono.transform.parent = transform;
        simpleSpawnPointMono.transform.localPosition = Vector3.zero;
        simpleSpawnPointMono.Initialize(transform, spawnProgressParticlesPrefab, spawnFinishedParticlesPrefab, arenaSpawnEvent);
        return simpleSpawnPointMono;
    }

    IEnumerable<Transform> GetTransformsForSpawnpoints()
    {
        // GetComponentsInChildren returns the parent itself and all active descendants, not only
        // direct children, so Except is what drops the parent.
        return spawnPointsParent.GetComponentsInChildren<Transform>().Except(spawnPointsParent.transform);
    }

    public void SetDependencies(EnemySpawner enemySpawner, VoidEvent enemiesSpawnEvent)
    {
        this.enemySpawner = enemySpawner;
        this.arenaSpawnEvent = enemiesSpawnEvent;
    }

    public void SetCombatManager(CombatManager combatManager)
    {
        this.combatManager = combatManager;
    }

    public void SetConfig(Config config)
    {
        this.config = config;
    }

    public void SetFX(
        ParticleSystem spawnProgressParticlesPrefab,
        ParticleSystem spawnFinishedParticlesPrefab,
        SoundEffect groupSpawnSound)
    {
        this.spawnProgressParticlesPrefab = spawnProgressParticlesPrefab;
        this.spawnFinishedParticlesPrefab = spawnFinishedParticlesPrefab;
        this.groupSpawnSound = groupSpawnSound;
    }

    public void Prepare()
    {
        CreateSpawnPoints();
    }

    public void Activate()
    {
        Activate(null);
    }

    /// <summary>
    /// Returns early when already active. Passing null keeps the current config but still resets
    /// the index, so a prespawned group 0 survives only when the same Config instance is passed
    /// again.
    /// </summary>
    public void Activate(Config config)
    {
        if (active)
            return;

        active = true;

        if (config != this.config || !prespawned)
        {
            if (config != null)
            {
                this.config = config;
            }

            currentGroupIndex = -1;
        }

        UpdateMusicMode();
        // arenaSpawnEvent and combatManager must be set by now, either serialized or through
        // SetDependencies and SetCombatManager.
        arenaSpawnEvent.OnEventRaised += UpdateState;
    }

    public void Deactivate()
    {
        if (!active)
            return;

        active = false;
        // Clearing prespawned makes the next Activate start again from index -1.
        prespawned = false;
        arenaSpawnEvent.OnEventRaised -= UpdateState;
    }

    public void PrespawnGroup(Config config, Vector3 enemiesLookPosition)
    {
        // SpawnGroup reads Groups from this.config, so the config must be stored before spawning.
        this.config = config;
        SpawnGroup(0, enemiesLookPosition, true);
        currentGroupIndex = 0;
        prespawned = true;
        prespawnedActivated = false;
    }

    /// <summary>
    /// Called on each arena spawn event and spawns at most one group per call. Example with 3
    /// groups: at -1 group 0 spawns; at 0 group 1 spawns once its condition is met; at 2 the
    /// spawner finishes when no tracked enemy is alive.
    /// </summary>
    void UpdateState()
    {
        if (!active)
            return;

        if (CurrentGroup == LastGroup && !CurrentGroupAlive())
        {
            Deactivate();
            OnAllSpawnedEnemiesKilled?.Invoke();
            return;
        }

        bool spawnNextGroup = CurrentGroup == null || (NextGroup != null && NextGroup.SpawnCondition.Met(spawnedAliveEnemies));
        if (spawnNextGroup)
        {
            SpawnNextGroup();
        }

        UpdateMusicMode();
    }

    private void UpdateMusicMode()
    {
        Player player = combatManager.Player.GetComponent<Player>();

        bool oneGroup = CurrentGroup != null && CurrentGroup.EnemySpawnDatas.Count >= 3;
        bool nextGroup = NextGroup != null && NextGroup.EnemySpawnDatas.Count >= 3;
        bool oneEnemy = spawnedAliveEnemies.Sum(x => x.Entity.CurrentHealth) <= 4;
        // The float cast avoids integer division: 4 of 10 health gives 0.4, under 0.41, while int
        // division would give 0.
        bool playerAlmostDead = (float)player.Entity.CurrentHealth / player.Entity.MaxHealth < 0.41f;

        // && binds tighter than ||, so this reads as oneGroup, or nextGroup together with
        // oneEnemy, or playerAlmostDead; with no living enemies the health sum is 0, so oneEnemy
        // is true.
        bool dangerousMusicMode =
            (oneGroup || nextGroup && oneEnemy) ||
            playerAlmostDead;

        GameManager.Instance.RhythmContext.MusicController.SetMusicMode(dangerousMusicMode ? MusicMode.IntensiveCombat : MusicMode.LightCombat);
    }

    /// <summary>
    /// True only if some tracked enemy is non-null with health above zero, counting survivors of
    /// earlier groups too.
    /// </summary>
    bool CurrentGroupAlive()
    {
        if (spawnedAliveEnemies.Count > 0)
        {
            return spawnedAliveEnemies.Any(x => x != null && x.Entity.CurrentHealth > 0);
        }
        return false;
    }

    public void KillCurrentEnemies()
    {
        foreach (var enemyController in spawnedEnemies)
        {
            enemyController.Despawn();
        }

        spawnedAliveEnemies.Clear();
        spawnedEnemies.Clear();
    }

    /// <summary>
    /// Public, so it can also be called outside UpdateState; an index past the last group makes
    /// Groups[index] throw. Enemies face the player's current position.
    /// </summary>
    public void SpawnNextGroup()
    {
        currentGroupIndex += 1;
        SpawnGroup(currentGroupIndex, combatManager.Player.GetComponent<Player>().CharacterMovement.Position);
    }

    void SpawnGroup(int groupIndex, Vector3 enemiesLookPostion, bool prespawn = false)
    {
        // Scores are computed once per group, so enemies added in this loop do not change them;
        // only the removal below keeps points from repeating.
        var spawnPointsPrioritized = GetSpawnPointsPrioritized();

        foreach (var enemySpawnData in Groups[groupIndex].EnemySpawnDatas)
        {
            // A negative index takes the best remaining point, or spawnPoints[0] once all are
            // used; a non-negative index wraps, so index 7 with 5 points gives point 2.
            SpawnPoint spawnPoint = enemySpawnData.SpawnPointIndex < 0 ?
                (spawnPointsPrioritized.FirstOrDefault() ?? spawnPoints[0])
                : spawnPoints[enemySpawnData.SpawnPointIndex % spawnPoints.Length];

            spawnPointsPrioritized.Remove(spawnPoint);

            var enemy = enemySpawnData.EnemyDefinition.Spawn(enemySpawner);
            // The callback leaves prespawned enemies out of combat until Update activates them.
            spawnPoint.Spawn(new[] { enemy }, (x) =>
            {
                if (!prespawn)
                {
                    x.EnterCombat();
                    x.EnableMovement();
                }
            });
            enemy.CharacterMovement.FacePosition(enemiesLookPostion, smooth: false);
            spawnedAliveEnemies.Add(enemy);

            var entity = enemy.GetComponent<Entity>();
            entity.OnDied += () => spawnedAliveEnemies.Remove(enemy);

            spawnedEnemies.Add(enemy);
            // CallOnDestroy ties removal from spawnedEnemies to the enemy's GameObject being
            // destroyed.
            enemy.gameObject.AddComponent<CallOnDestroy>().AddCallback(() => spawnedEnemies.Remove(enemy));

            OnEnemySpawned?.Invoke(enemy);
        }

        if (!prespawn)
        {
            groupSpawnSound.Play();
        }
    }

    /// <summary>
    /// Resets group progress and despawns enemies but leaves active and the event subscription as
    /// they are.
    /// </summary>
    public void Restart()
    {
        currentGroupIndex = -1;
        prespawned = false;
        prespawnedActivated = false;
        KillCurrentEnemies();
    }

    List<SpawnPoint> GetSpawnPointsPrioritized()
    {
        var playerPos = combatManager.Player.transform.position;
        var enemiesPositions = spawnedAliveEnemies
            .Select(x => x.transform.position)
            .ToList();

        return SpawnUtils.GetSpawnPointsPrioritized(spawnPoints, playerPos, enemiesPositions).ToList();
    }
}

public static class SpawnUtils
{
    // Returns given spawn points, sorted by priority in decreasinng order (first one has most priority)
    public static IEnumerable<T> GetSpawnPointsPrioritized<T>(this IEnumerable<T> spawnPoints, Vector3 playerPos, ICollection<Vector3> enemiesPositions) where T : ISpawnPoint
    {
        // ToList evaluates the scores at once. Player distance d under 5 scores d/5 and rises to
        // 1; from 5 it scores (12 - d)/7, reaching 0 at 12 and going negative beyond.
        return spawnPoints.OrderByDescending(spawnPoint => {
            float modifier = 1;
            if (enemiesPositions != null && enemiesPositions.Count > 0)
            {
                var minEnemyDist = enemiesPositions.Select(enemyPos => Vector3.Distance(spawnPoint.Position, enemyPos)).Min();
                // InverseLerp clamps, so a nearest enemy within 0.75 zeroes the score, one beyond
                // 2.5 leaves it whole; at 1.625 the modifier is 0.5.
                modifier = Mathf.InverseLerp(0.75f, 2.5f, minEnemyDist);
            }
            var playerDist = Vector3.Distance(playerPos, spawnPoint.Position);
            // Example: d = 3 gives 0.6, d = 8 gives 4/7, about 0.57; with a 0.5 modifier d = 3
            // ends at 0.3.
            var preModifyResult = playerDist < 5 ?
                Mathf.InverseLerp(0, 5, playerDist) :
                (12 - playerDist) / 7;
            return preModifyResult * modifier;
            }).ToList();
    }
}
