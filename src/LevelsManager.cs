using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using MibeNo.Audio;
using Unity.AI.Navigation;
using UnityEngine;
using Utility.Events;

/// <summary>
/// Holds the main levels in play order and the shared objects every level is built with, and
/// prepares the levels once at game start: navmeshes, configuration and thumbnails. It also
/// keeps which level first unlocks each player power.
/// </summary>
public class LevelsManager : MonoBehaviour
{
    [SerializeField] private LevelsPlayer levelsPlayer;
    [SerializeField] private LevelTransitions levelTransitions;
    [SerializeField] private LightController lightController;

    [Header("Shared level content")]
    [SerializeField] private ElectricFloorManager electricFloorManagerPrefab;
    [SerializeField] private VoidEvent spawnEnemiesEvent;
    [SerializeField] private ParticleSystem spawnProgressParticlesPrefab;
    [SerializeField] private ParticleSystem spawnFinishedParticlesPrefab;
    [SerializeField] private SoundEffect enemyGroupSpawnSound;

    private Level[] levels = Array.Empty<Level>();
    private readonly List<Level> preparedLevels = new List<Level>();
    private GameplayManager gameplayManager;
    private PowersProgress powersLevelProgress;

    /// <summary>
    /// The main levels in play order; the test chapter is not among them.
    /// </summary>
    public IReadOnlyList<Level> Levels => levels;

    /// <summary>
    /// The first main level that unlocks a keychain, where the keychains tutorial is shown.
    /// </summary>
    public Level FirstKeychainLevel { get; private set; }

    public PowersProgress PowersLevelProgress => powersLevelProgress ??= new PowersProgress(GetPlayOrderIndex);

    public CombatManager CombatManager { get; private set; }
    public EnemySpawner EnemySpawner { get; private set; }

    public ElectricFloorManager ElectricFloorManagerPrefab => electricFloorManagerPrefab;
    public VoidEvent SpawnEnemiesEvent => spawnEnemiesEvent;
    public ParticleSystem SpawnProgressParticlesPrefab => spawnProgressParticlesPrefab;
    public ParticleSystem SpawnFinishedParticlesPrefab => spawnFinishedParticlesPrefab;
    public SoundEffect EnemyGroupSpawnSound => enemyGroupSpawnSound;

    public void SetLevels(IEnumerable<Level> mainLevels)
    {
        levels = mainLevels.ToArray();
        FirstKeychainLevel = levels.OfType<DefaultLevel>().FirstOrDefault(x => x.KeychainToUnlock != null);
    }

    /// <summary>
    /// Points the levels at the running gameplay; all null while no gameplay is spawned.
    /// </summary>
    public void SetDependencies(CombatManager combatManager, EnemySpawner enemySpawner, GameplayManager gameplayManager)
    {
        CombatManager = combatManager;
        EnemySpawner = enemySpawner;
        this.gameplayManager = gameplayManager;
    }

    /// <summary>
    /// Creates the preparation of the given levels (all of them, test levels included), to be run
    /// as a coroutine through Perfrom.
    /// </summary>
    public PrepareLevelsOperation PrepareLevels(IEnumerable<Level> levelsToPrepare)
    {
        return new PrepareLevelsOperation(this, levelsToPrepare.ToList());
    }

    private int GetPlayOrderIndex(Level level)
    {
        int index = preparedLevels.IndexOf(level);
        return index >= 0 ? index : Array.IndexOf(levels, level);
    }

    /// <summary>
    /// What a level may hook into while it is being configured.
    /// </summary>
    public interface IPreparationContextHandle
    {
        /// <summary>
        /// Raised once every prepared level has its navmesh.
        /// </summary>
        event Action OnNavmeshesGenerated;
    }

    /// <summary>
    /// Spreads the preparation over frames, one level a frame: first the navmesh of every default
    /// level whose scene was not processed at build time, then each level's configuration and
    /// thumbnail. Completed is set and OnCompleted raised at the end.
    /// </summary>
    public class PrepareLevelsOperation
    {
        private readonly LevelsManager levelsManager;
        private readonly List<Level> levels;
        private readonly PreparationContext context = new PreparationContext();
        private bool started;

        public event Action OnCompleted;

        public bool Completed { get; private set; }

        public PrepareLevelsOperation(LevelsManager levelsManager, List<Level> levels)
        {
            this.levelsManager = levelsManager;
            this.levels = levels;
        }

        public IEnumerator Perfrom()
        {
            if (started)
            {
                yield break;
            }
            started = true;

            levelsManager.preparedLevels.Clear();
            levelsManager.preparedLevels.AddRange(levels);

            DefaultLevelsData defaultLevelsData = GameManager.Instance.DefaultLevelsData;
            foreach (DefaultLevel defaultLevel in levels.OfType<DefaultLevel>())
            {
                if (defaultLevel.GetComponent<NavMeshSurface>() == null)
                {
                    if (defaultLevelsData == null)
                    {
                        Debug.LogError($"Level {defaultLevel.name} has no navmesh and no default levels data to build one", defaultLevel);
                        continue;
                    }

                    defaultLevel.GenerateNavmesh_ProcessScene(defaultLevelsData);
                    yield return null;
                }
            }

            LevelsThumbnailsManager thumbnailsManager = GameManager.Instance.LevelsThumbnailsManager;
            foreach (Level level in levels)
            {
                // Configuring collects the template's active parts, so the template is active
                // meanwhile, as for its navmesh, and its own state is restored afterwards.
                bool wasActive = level.gameObject.activeSelf;
                level.gameObject.SetActive(true);
                level.Configure(levelsManager, levelsManager.levelsPlayer, levelsManager.levelTransitions, levelsManager.lightController, context);
                level.gameObject.SetActive(wasActive);
                if (level.Thumbnail == null)
                {
                    level.Thumbnail = thumbnailsManager.TryGetGeneratedThumbnail(level);
                }
                yield return null;
            }

            context.NotifyNavmeshesGenerated();

            Completed = true;
            OnCompleted?.Invoke();
        }
    }

    private class PreparationContext : IPreparationContextHandle
    {
        public event Action OnNavmeshesGenerated;

        public void NotifyNavmeshesGenerated()
        {
            OnNavmeshesGenerated?.Invoke();
        }
    }

    /// <summary>
    /// Per power, the level from which it is available; later levels in play order have it too.
    /// </summary>
    public class PowersProgress
    {
        public PowerProgress Kick { get; }
        public PowerProgress Shoot { get; }
        public PowerProgress Throw { get; }

        public PowersProgress(Func<Level, int> playOrderIndex)
        {
            Kick = new PowerProgress(playOrderIndex);
            Shoot = new PowerProgress(playOrderIndex);
            Throw = new PowerProgress(playOrderIndex);
        }
    }

    public class PowerProgress
    {
        private readonly Func<Level, int> playOrderIndex;
        private Level unlockLevel;

        public PowerProgress(Func<Level, int> playOrderIndex)
        {
            this.playOrderIndex = playOrderIndex;
        }

        /// <summary>
        /// When several levels unlock the power, the earliest in play order counts.
        /// </summary>
        public void SetUnlockedOnLevel(Level level)
        {
            if (unlockLevel == null || playOrderIndex(level) < playOrderIndex(unlockLevel))
            {
                unlockLevel = level;
            }
        }

        public bool IsUnlockedOnLevel(Level level)
        {
            if (unlockLevel == null || level == null)
            {
                return false;
            }

            if (level == unlockLevel)
            {
                return true;
            }

            int levelIndex = playOrderIndex(level);
            return levelIndex >= 0 && levelIndex >= playOrderIndex(unlockLevel);
        }
    }
}
