/*
 * Places a level prefab in the scene behind a directional transition and wires its arena, hazards
 * and camera into the shared combat and gameplay managers. Setup stores the managers, copies and
 * repositions the nav mesh, registers the arena's spawner with the combat manager and adds its
 * camera to the gameplay manager's list. PerformTransition later reveals the level and activates
 * hazards once the previous level is hidden. Leaving goes through RequestExit, which starts a
 * despawn timeline and raises OnReadyToExit when it ends; Destroy undoes what Setup registered.
 */
using System;
using UnityEngine;
using UnityEngine.AI;
using Unity.AI.Navigation;
using MibeNo.MovementSystems;

/// <summary>
/// Lifetime: SetValues/Setup, PerformTransition, optional RequestExit, then Destroy, which also
/// deactivates hazards, drops the camera and spawner registrations and stops the exit sequence.
/// </summary>
public class DefaultLevelInstance : MonoBehaviour, IExitableLevel
{
    [ field: SerializeField] public Arena Arena { get; private set; }
    [ field: SerializeField] public LevelFlow.LevelFlowTimeline Timeline { get; set; }
    [ field: SerializeField] public Transform OnRestartSpawnPoint { get; set; }
    [ field: SerializeField] public LevelCustomEvent OnLevelLoadTransition { get; private set; }
    public bool ExitRequested => exitAlreadyRequested;
    [field: SerializeField] public EnvironmentInteractionsContext EnvironmentInteractionsContext { get; private set; } = new EnvironmentInteractionsContext();
    [field: SerializeField] public HazardsContext HazardsContext { get; private set; } = new HazardsContext();

    public event Action<Vector3> OnReadyToExit;

    bool exitAlreadyRequested;
    bool alreadySetup;
    
    // Setup:
    bool despawnPlayerOnExit;
    /// <summary>
    /// Holds the despawn timeline that RequestExit fills through the ref parameter, so Destroy can
    /// stop it if the level is torn down while the sequence is still playing.
    /// </summary>
    TimelinePlayer timelinePlayer;
    
    // Dependencies:
    CommonScenarioUtility commonScenarioUtility;
    CombatManager combatManager;
    LevelTransitions levelTransitions;
    LevelTransitions.Level levelTransitionsLevel;
    /// <summary>
    /// Kept from Setup until PerformTransition passes it to HazardsContext.Activate; hazards are
    /// not activated before that point.
    /// </summary>
    int electricFloorStartBeat;
    bool disableHazardsAfterCombat;

    /// <summary>
    /// Only clears serialized references when Unity destroys the object; the registrations made in
    /// Setup are undone by the Destroy method below, not here.
    /// </summary>
    void OnDestroy()
    {
        OnLevelLoadTransition = null;
        Timeline = null;
    }
    
    public void SetValues(Arena arena)
    {
        this.Arena = arena;
    }

    public void Setup(
        CommonScenarioUtility commonScenarioUtility,
        CombatManager combatManager,
        LevelsManager levelsManager,
        LevelTransitions levelTransitions,
        GameplayBackgrounds.BackgroundDefinition backgroundDefinition,
        ILightSettings lightSettings,
        Vector3 transitionDirection,
        int electricFloorStartBeat,
        bool despawnPlayerOnExit,
        bool disableHazardsAfterCombat,
        LevelCustomEvent onLevelLoadTransition)
    {
        alreadySetup = true;
        this.commonScenarioUtility = commonScenarioUtility;
        this.levelTransitions = levelTransitions;
        this.combatManager = combatManager;
        this.despawnPlayerOnExit = despawnPlayerOnExit;
        this.disableHazardsAfterCombat = disableHazardsAfterCombat;
        this.electricFloorStartBeat = electricFloorStartBeat;
        OnLevelLoadTransition = onLevelLoadTransition;
        
        // Level transitions setup:
        levelTransitionsLevel = new LevelTransitions.Level(
            gameObject,
            backgroundDefinition,
            lightSettings,
            50f);
        {
            NavMeshSurface navMeshSurface = GetComponent<NavMeshSurface>();
            // Replaces the surface's nav mesh data with a copy, so the position change below moves
            // this instance's mesh and not the original asset.
            navMeshSurface.navMeshData = Instantiate(navMeshSurface.navMeshData);
            
            // Computes where the level sits for the given transition direction; the root is moved
            // there before the nav mesh is aligned.
            var transitionData = levelTransitions.GetDirectionalTransitionData(transitionDirection, levelTransitionsLevel);
            // Position level transitions to the default "through hole" position:
            transform.position = transitionData.TargetPosition;
            
            // Aligns the copied mesh with the new root position; without it agents would keep
            // using the mesh at the prefab's previous location.
            navMeshSurface.navMeshData.position = navMeshSurface.transform.position;
        }
        // Activated only after repositioning and nav mesh alignment are both done.
        gameObject.SetActive(true);
        
        // Arena setup:
        Arena.SetDependecies(
            levelsManager.CombatManager,
            levelsManager.EnemySpawner,
            levelsManager.SpawnEnemiesEvent,
            levelsManager.SpawnProgressParticlesPrefab,
            levelsManager.SpawnFinishedParticlesPrefab,
            levelsManager.EnemyGroupSpawnSound);
        // The arena camera stays off until PerformTransition turns it on.
        Arena.DeactivateCamera();
        
        // Combat setup:
        combatManager.SetCurrentEnemiesGroupsSpawner(Arena.EnemySpawner);
        
        // Added here and removed again in Destroy.
        Singleton<GameplayManager>.GetInstance().VCams.Add(Arena.VCam);
    }

    public void NotifyNoMoreCombatSegments()
    {
        if (disableHazardsAfterCombat) {
            HazardsContext.Deactivate();
        }
    }

    public void PerformTransition(Action onTransition)
    {
        // Hazard activation and the caller's onTransition run inside the callback, once the
        // previous level is hidden, while the camera and player placement below happen
        // immediately.
        levelTransitions.Show(
            levelTransitionsLevel,
            onPreviousLevelHidden: () => {
                HazardsContext.Activate(combatManager, electricFloorStartBeat);
                onTransition?.Invoke();
            },
            levelHiddenDelay: .1f
        );
        
        Arena.EnableCameraFollow();
        Arena.ActivateCamera();
        Arena.PutPlayerAtDefaultSpawnPoint();
        
        combatManager.Player.GetComponent<Player>().ModelController.SetVirtualModel();
    }

    public void PutPlayerAtDefaultSpawnPoint()
    {
        Arena.PutPlayerAtDefaultSpawnPoint();
    }

    public void PutPlayerAtSpawnPoint(Transform spawnpoint)
    {
        Arena.PutPlayerAtSpawnpoint(spawnpoint);
    }

    public Action[] CreateSpawnSequence(DefaultLevelInstance levelInstance, Transform spawnpoint, Action performLevelTransition, Action onSpawn)
    {
        Arena arena = levelInstance.Arena;
        // The player is taken from this instance's combat manager even when levelInstance is a
        // different instance.
        Player player = combatManager.Player.GetComponent<Player>();

        return commonScenarioUtility.CreateSpawnSequence(arena,
            performLevelTransition: () => {
                performLevelTransition?.Invoke();
                this.PutPlayerAtSpawnPoint(spawnpoint);
            },
            onSpawn: () => {
                player.ModelController.SetVirtualModel();
                player.FX.ShowIndicators();
                
                onSpawn?.Invoke();
            });
    }
    public void Destroy()
    {
        // Reverses Setup's registrations; HazardsContext.Deactivate returns early when hazards
        // were never activated or were already turned off by NotifyNoMoreCombatSegments.
        combatManager.UnsetCurrentEnemiesGroupsSpawner(Arena.EnemySpawner);
        HazardsContext.Deactivate();
        Singleton<GameplayManager>.GetInstance().VCams.Remove(GetComponentInChildren<Arena>().VCam);
        Arena.EnemySpawner.Deactivate();
        if (levelTransitionsLevel != null) {
            levelTransitions.RemoveLevel(levelTransitionsLevel);
        }
        // Stops a despawn sequence still running from RequestExit; when no exit was requested the
        // field is null and nothing happens.
        timelinePlayer?.Stop();
        Destroy(gameObject);
    }

    public void RequestExit(Vector3 levelExitDirection)
    {
        // Later calls return here, so each instance starts at most one despawn sequence.
        if (exitAlreadyRequested) return;
        exitAlreadyRequested = true;
     
        commonScenarioUtility.StartDespawnSequence(ref timelinePlayer, () => {
            OnReadyToExit?.Invoke(levelExitDirection);
        }, despawnPlayerOnExit);
    }
}
