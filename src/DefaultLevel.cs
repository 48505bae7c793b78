/*
 * Runs one playable level. Configure sets up a hidden DefaultLevelInstance template on this
 * GameObject, and Load later clones that template into a live instance, starts the music and plays
 * two timelines in turn. The first is a fixed spawn sequence; the second is the level's authored
 * segment flow. The live instance, both timeline players, the shared LoadLevelContext and the
 * per-load LocalLoadLevelContext are fields that Load, RestartLevel and Unload all read and
 * replace. Restarts destroy the live clone and spawn a new one at a checkpoint index taken from
 * LocalLoadLevelContext. Editor-side processing methods build a navmesh and merge meshes on the
 * template hierarchy.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Cinemachine;
using DG.Tweening;
using GameplayBackgrounds;
using LevelFlow;
using ValvaZa.DiscoSamurai.Keychains.UnlockConditions;
using MibeNo.Utility;
using Unity.AI.Navigation;
using Unity.VisualScripting;
using UnityEngine;
using UnityEngine.AI;
using UnityEngine.Localization;
using UnityEngine.Rendering.Universal;
using UnityEngine.Serialization;
using Utility;
using MibeNo;
using MibeNo.MovementSystems;

/// <summary>
/// Each load or restart works on a clone of this GameObject, and the clone carries its own copy of
/// this component, pointed back here through SourceLevel.
/// </summary>
public class DefaultLevel : Level
{
    [SerializeField]
    private LevelConfig levelConfig;
    [Space]
    [FormerlySerializedAs("exitDirection")]
    [SerializeField]
    private Vector3 defaultExitDirection;
    [SerializeField]
    private BackgroundDefinition backgroundDefinition;
    [SerializeField]
    private LightSettingsSO lightSettings;    
    
    [Header("Music")]
    [SerializeField]
    private bool useSongIntro = true;
    [SerializeField]
    private bool fadeOutOnStart = false;
    [SerializeField]
    private MusicMode initialMusicMode;
    /// <summary>
    /// When assigned, this replaces the chapter song in both Load and PlaySong. When null, PlaySong
    /// called with stopOnEmptyOverride stops the music instead.
    /// </summary>
    [SerializeField]
    private SegmentedSong songOverride;
    
    private const string KeychainsTitle = "Keychain";
    [SerializeField]
    private Keychain keychainToUnlock;
    [SerializeField]
    private KeychainUnlockConditionContainer keychainUnlockCondition;
    
    [Header("Scenario")]
    [SerializeField]
    private bool prespawnFirstEnemiesGroup = false;
    [SerializeField]
    private bool disableHazardsAfterCombat = true;
    [SerializeField]
    private bool despawnOnStart = true;
    [SerializeField]
    private bool despawnPlayerOnExit = true;
    [SerializeField]
    private bool useFadeExitTransition;
    [SerializeField]
    private LocalizedString fadeExitTransitionMessage;
    [SerializeField]
    private float fadeExitTransitionMessageDuration = 2f;
    [Space(20f)]
    [SerializeField]
    private LevelCustomEvent onLevelLoad;
    [SerializeField]
    private LevelCustomEvent onLevelLoadTransition;
    [SerializeField]
    private LevelFlowTimeline timeline;

    private const string LogicFoldoutTitle = "Logic";

    /// <summary>
    /// Added in Configure and never played directly. SpawnLevelAndPlay clones it for every run.
    /// </summary>
    private DefaultLevelInstance levelTemplate;
    /// <summary>
    /// The clone currently in play. It is replaced on each spawn and set to null on Unload.
    /// </summary>
    private DefaultLevelInstance levelInstance;

    [SerializeField]
    private LevelTransitions levelTransitions;
    [SerializeField]
    private LightController lightController;
    
    private CombatManager combatManager;

    /// <summary>
    /// Supplied by the caller and kept across restarts. The restart delegates installed on it call
    /// back into this level.
    /// </summary>
    private LoadLevelContext loadLevelContext;
    /// <summary>
    /// Created fresh on each Load and reused across restarts. It holds the checkpoint indices and
    /// the completion flag.
    /// </summary>
    private LocalLoadLevelContext localLoadLevelContext;
    
    /// <summary>
    /// Runs the fixed spawn sequence built by CreateDefaultTimeline. Unload and RestartLevel stop
    /// whichever player was stored last.
    /// </summary>
    private TimelinePlayer timelinePlayer;
    /// <summary>
    /// Runs the authored segments after the spawn sequence. A new one is added to each clone.
    /// </summary>
    private LevelFlowTimelinePlayer levelFlowTimelinePlayer;

    private GameplayUI gameplayUI;
    private LevelsManager levelsManager;
    
    public event Action OnLoad;
    public event Action OnUnload;
    public event Action<ActionReference> OnCombatStart;

    /// <summary>
    /// Filled in Configure from Resources. Its keychain tutorial data is read when this is the
    /// first keychain level.
    /// </summary>
    [HideInInspector] [SerializeField] private DefaultLevelCommonData defaultLevelCommonData;
    /// <summary>
    /// Set in Configure when any enemy definition in any combat group reports MightHaveBarrier.
    /// </summary>
    [HideInInspector] [SerializeField] private bool possibleEnemyWithBarrier;
    
    public CombatManager CombatManager => combatManager;
    public BackgroundDefinition BackgroundDefinition => backgroundDefinition;
    public LevelsManager LevelsManager => levelsManager;
    public DefaultLevelInstance LevelInstance => levelInstance;
    public Keychain KeychainToUnlock => keychainToUnlock;
    public KeychainUnlockConditionContainer KeychainUnlockCondition => keychainUnlockCondition;
    public LocalLoadLevelContext LoadLevelContext => localLoadLevelContext;

    /// <summary>
    /// Built on Load with one config per combat group, in the same order as
    /// levelConfig.CombatGroups.
    /// </summary>
    private IReadOnlyList<EnemiesGroupsSpawner.Config> enemyGroupsSpawnerConfigs;

    public LevelFlowTimeline Timeline => timeline;
    
    public LevelConfig LevelConfig => levelConfig;

    /// <summary>
    /// Set on each clone to the DefaultLevel that spawned it, so RequestBossSpawn called on the
    /// clone reaches the source's flow player.
    /// </summary>
    public DefaultLevel SourceLevel { get; set; }

    public class GenerateNavMeshResult
    {
        public NavMeshData NavMeshData { get; }

        public GenerateNavMeshResult(NavMeshData navMeshData)
        {
            NavMeshData = navMeshData;
        }
    }

    /// <summary>
    /// Editor callback that re-validates the timeline whenever inspector values change.
    /// </summary>
    private void OnValidate()
    {
        timeline.Validate();
    }
    
    /// <summary>
    /// Replaces the timeline with exactly two segments, in order: a combat segment, then an
    /// end-of-level event.
    /// </summary>
    public void SetDefaultTimeline()
    {
        timeline.Clear();

        LevelFlowSegmentContainer combatContainer = new LevelFlowSegmentContainer();
        combatContainer.SetAsCombatSegment();
        LevelFlowSegmentContainer endLevelEventContainer = new LevelFlowSegmentContainer();
        endLevelEventContainer.SetAsEndLevelEvent();
        
        timeline.AddSegment(combatContainer);
        timeline.AddSegment(endLevelEventContainer);
    }

    /// <summary>
    /// Must run before Load, because SpawnLevelAndPlay clones levelTemplate. It also records which
    /// powers this level unlocks and registers a fade exit transition when one is enabled.
    /// </summary>
    public override void Configure(LevelsManager levelsManager, LevelsPlayer levelsPlayer, LevelTransitions levelTransitions, LightController lightController, LevelsManager.IPreparationContextHandle preparationContextHandle)
    {
        this.levelsManager = levelsManager;
        this.levelTransitions = levelTransitions;
        this.lightController = lightController;

        // Reuses the existing template component when Configure runs again, so no second
        // DefaultLevelInstance is added.
        if (levelTemplate == null)
        {
            levelTemplate = gameObject.AddComponent<DefaultLevelInstance>();
        }
        
        levelTemplate.SetValues(levelTemplateArena);
        levelTemplate.Timeline = timeline;
        
        levelTemplate.HazardsContext.Configure(levelTemplate.gameObject, levelsManager);
        // The NavMeshSurface is fetched only when the navmeshes-generated callback fires, not at
        // this point.
        preparationContextHandle.OnNavmeshesGenerated += () => levelTemplate.HazardsContext.SetNavMeshSurface(levelTemplate.GetComponent<NavMeshSurface>());  
        
        levelTemplate.EnvironmentInteractionsContext.Configure(levelTemplate.gameObject);

        if (levelConfig.UnlockKickAttack)
        {
            levelsManager.PowersLevelProgress.Kick.SetUnlockedOnLevel(this);
        }
        if (levelConfig.UnlockShootAttack)
        {
            levelsManager.PowersLevelProgress.Shoot.SetUnlockedOnLevel(this);
        }
        if (levelConfig.UnlockThrow)
        {
            levelsManager.PowersLevelProgress.Throw.SetUnlockedOnLevel(this);
        }

        if (useFadeExitTransition)
        {
            levelsPlayer.SetFadeTransition(this, fadeExitTransitionMessage, fadeExitTransitionMessageDuration);
        }

        defaultLevelCommonData = Resources.Load<DefaultLevelCommonData>("DefaultLevelCommonData");
        
        // Walks combat groups, then enemy groups, then spawn data, skipping null enemy
        // definitions. A null levelConfig yields false here instead of throwing.
        possibleEnemyWithBarrier = levelConfig != null
                                            && levelConfig.CombatGroups.Any(
                                            x => x.EnemiesGroups.Any(
                                            b => b.EnemySpawnDatas.Any(a => a.EnemyDefinition != null && a.EnemyDefinition.MightHaveBarrier)));
    }

    public override void NotifyChapterStartSoon(float timeLeft)
    {
        // Schedules the song so it begins timeLeft seconds from now, when the chapter starts.
        PlaySong(timeLeft);
    }
    
    /// <summary>
    /// Schedules the song on the DSP clock. For example, with a current DSP time of 100.0 and
    /// timeLeft 2.5, StartDspTime becomes 102.5.
    /// </summary>
    public void PlaySong(float timeLeft, bool stopOnEmptyOverride = false, bool useFade = true)
    {
        // RestartLevel uses this for boss levels: with no override song, the music stops instead
        // of the chapter song restarting.
        if (stopOnEmptyOverride && songOverride == null)
        {
            GameManager.Instance.RhythmContext.MusicController.Stop();
            return;
        }

        FadeableSegmentedSongPlayer.SongStartConfig songStartConfig;
        // Without fade, fading is disabled entirely. With fade, only MuteCurrent is set to false
        // and the other fade settings keep their defaults.
        if (useFade == false)
        {
            songStartConfig = new FadeableSegmentedSongPlayer.SongStartConfig()
            {
                FadeConfig = new FadeableSegmentedSongPlayer.FadeConfig(){ Enabled = false },
            };
        }
        else
        {
            songStartConfig = new FadeableSegmentedSongPlayer.SongStartConfig()
            {
                FadeConfig = new FadeableSegmentedSongPlayer.FadeConfig(){ MuteCurrent = false },
            };
        }
        songStartConfig.StartWithIntro = useSongIntro;
        songStartConfig.StartDspTime = SmoothDSP.CalculateCurrentDSPTime() + timeLeft;
        // Muted is nullable: it is true when fadeOutOnStart is set, otherwise null rather than
        // false.
        songStartConfig.Muted = fadeOutOnStart ? true : null;
        FadeableSegmentedSongPlayer.SongStartConfig startConfig = songStartConfig;
        
        Singleton<GameplayManager>.GetInstance().GameplayLogic.MusicDirector.StartSong(this, songOverride != null ? songOverride : Chapter.Song, false, startConfig);
    }

    /// <summary>
    /// Installs restart callbacks on the shared context, resets the local checkpoint state, starts
    /// the music, spawns the instance and fires the load events. OnLoad is raised last.
    /// </summary>
    public override void Load(LoadLevelContext loadLevelContext, bool instantTransition)
    {
        this.loadLevelContext = loadLevelContext;
        loadLevelContext.LoadedLevelExitDirection = defaultExitDirection;

        // A full restart goes back to the first checkpoint reached, not to index 0. Before any
        // checkpoint, FirstReachedCheckpoint is -1, which SpawnLevelAndPlay treats as starting
        // from the beginning.
        loadLevelContext.SetRestartBehaviour(
            new LevelRestartBehaviour(
                CanRestartLevel,
                () => RestartLevel(localLoadLevelContext.FirstReachedCheckpoint)));
        // The third delegate reports whether a checkpoint restart would land where a full restart
        // does, which happens when the latest checkpoint equals the first one reached.
        loadLevelContext.SetRestartToCheckpointBehaviour(
            new LevelRestartToCheckpointBehaviour(
                CanRestartToCheckpoint,
                () => RestartLevel(localLoadLevelContext.SegmentCheckpointIndex),
                () => localLoadLevelContext.FirstReachedCheckpoint == localLoadLevelContext.SegmentCheckpointIndex));

        // ToList materializes each group's enemy groups into its own new list.
        enemyGroupsSpawnerConfigs = levelConfig.CombatGroups.Select(
            x => new EnemiesGroupsSpawner.Config(x.EnemiesGroups.ToList())).ToList();

            
        // Replaced here, so checkpoints and completion from an earlier load of this level do not
        // carry over. Restarts keep using the same object.
        localLoadLevelContext = new LocalLoadLevelContext();
        
        gameplayUI = Singleton<GameplayManager>.GetInstance().GameplayUI;

        GameManager.Instance.RhythmContext.MusicController.SetMusicMode(initialMusicMode);
        // When fading out, no song starts during Load. PlaySong can start one later.
        if (fadeOutOnStart)
        {
            GameManager.Instance.RhythmContext.MusicController.FadeOut(3f);
        }
        else
        {
            FadeableSegmentedSongPlayer.SongStartConfig startConfig = new FadeableSegmentedSongPlayer.SongStartConfig()
            {
                StartWithIntro = useSongIntro
            };
            
            Singleton<GameplayManager>.GetInstance().GameplayLogic.MusicDirector.StartSong(this, songOverride != null ? songOverride : Chapter.Song, false, startConfig);
        }
        
        // The callback runs the live clone's load-transition event and is handed to the instance's
        // PerformTransition. Here -1 means no checkpoint and false means this is not a restart.
        SpawnLevelAndPlay(loadLevelContext.PreviousLevel, loadLevelContext.NotifyFinished, loadLevelContext.OnTransitionRef, instantTransition, false, -1, () =>
        {
            levelInstance.OnLevelLoadTransition.Perform(() => {}, Singleton<GameplayManager>.GetInstance().SendSignal);
        });
        
        // Runs after SpawnLevelAndPlay has returned and the spawn timeline has been started.
        onLevelLoad?.Perform(() => {}, Singleton<GameplayManager>.GetInstance().SendSignal);

        OnLoad?.Invoke();
    }

    public void ScheduleOutro_UE()
    {
        GameManager.Instance.RhythmContext.MusicController.SegmentedSongPlayer.ScheduleOutro();
    }
    
    public void MakePlayerFaceTarget_UE(Transform target)
    {
        Singleton<GameplayManager>.GetInstance().Player.CharacterMovement.Face(target, true);
    }

    /// <summary>
    /// Shared by first load and restart. It destroys any previous clone, clones the template, wires
    /// the exit handler, inserts the keychain tutorial when needed, sets up the instance and flow
    /// player, optionally prespawns, and then plays the spawn timeline.
    /// </summary>
    private void SpawnLevelAndPlay(Level previousLevel, Action onFinished, ActionReference beatEvent, bool requireInstantTransition, bool isRestart, int segmentCheckpointIndex = -1, Action onTransition = null)           
    {
        if (levelInstance != null)
        {
            // Destroying the old clone before making a new one keeps a single live instance.
            levelInstance.Destroy();
        }
        
        LevelsManager levelsManager = GameManager.Instance.LevelsManager;
        
        combatManager = Singleton<GameplayManager>.GetInstance().CombatManager;

        Player player = combatManager.Player.GetComponent<Player>();
        CommonScenarioUtility commonScenarioUtility = GetComponentInParent<CommonScenarioUtility>();

        // The clone is placed under the same parent as the template.
        levelInstance = Instantiate(levelTemplate, levelTemplate.transform.parent);
        // Instantiate copies the whole GameObject, including its DefaultLevel, so the copy is
        // linked back to this source.
        levelInstance.GetComponent<DefaultLevel>().SourceLevel = this;
        
        // The exit direction reported by the instance replaces the default before the context is
        // told the level finished.
        levelInstance.OnReadyToExit += levelExitDirection =>
        {
            loadLevelContext.LoadedLevelExitDirection = levelExitDirection; 
            
            loadLevelContext.NotifyFinished();
        };

        if (this == levelsManager.FirstKeychainLevel)
        {
            LevelFlowSegmentContainer keychainsTutorialContainer = new LevelFlowSegmentContainer();
            keychainsTutorialContainer.SetAsTutorialSegment(defaultLevelCommonData.KeychainsTutorialPupupData);
            // Inserting at index 0 shifts every later segment index up by one, and checkpoint
            // indices count from that shifted timeline.
            levelInstance.Timeline.InsertSegment(keychainsTutorialContainer, 0);
        }
        
        // Landing is skipped on instant transitions and whenever there is no previous level. That
        // includes every restart, because RestartLevel passes null.
        bool skipLandingAnimation = requireInstantTransition || previousLevel == null;
        Vector3 landingDirection;
        if (skipLandingAnimation)
        {
            landingDirection = Vector3.zero;
        }
        else
        {
            // A zero exit direction from the previous level falls back to Vector3.right.
            landingDirection = loadLevelContext.PreviousLevelExitDirection != Vector3.zero ? loadLevelContext.PreviousLevelExitDirection : Vector3.right;
        }
        
        // The beat argument is the one after the current beat. The clone's own
        // onLevelLoadTransition is passed in as well.
        levelInstance.Setup(commonScenarioUtility, combatManager, levelsManager, levelTransitions, backgroundDefinition, lightSettings, landingDirection,
            GameManager.Instance.RhythmContext.BeatSystem.CurrentBeat + 1,
            despawnPlayerOnExit,
            disableHazardsAfterCombat,
            levelInstance.GetComponent<DefaultLevel>().onLevelLoadTransition);

        Singleton<GameplayManager>.GetInstance().LevelInstance = levelInstance.gameObject;

        levelFlowTimelinePlayer = levelInstance.gameObject.AddComponent<LevelFlowTimelinePlayer>();
        // When the flow ends, the instance is asked to exit in defaultExitDirection. The two
        // interaction callbacks let segments turn environment interactions off and on.
        levelFlowTimelinePlayer.Configure(
            levelInstance.Timeline.Segments, this, levelConfig,
            enemyGroupsSpawnerConfigs,
            () => levelInstance.RequestExit(defaultExitDirection),
            levelInstance.EnvironmentInteractionsContext.DisableInteractions,
            levelInstance.EnvironmentInteractionsContext.EnableInteractions);

        // The first combat group is prespawned only if the first combat segment lies at or after
        // the checkpoint. For example, with combat at index 1 and checkpoint 3 it is skipped; with
        // checkpoint -1 any index qualifies.
        if (prespawnFirstEnemiesGroup)
        {
            LevelFlowSegmentContainer combatSegmentContainer = levelInstance.Timeline.Segments.FirstOrDefault(x => x.SegmentType == LevelFlowSegmentType.CombatSegment);
            int currentCombatSegmentContainerIndex = levelInstance.Timeline.Segments.ToList().IndexOf(combatSegmentContainer);
            
            if (combatSegmentContainer != null
                && currentCombatSegmentContainerIndex >= segmentCheckpointIndex)
            {
                // Only the first combat group's config is prespawned, placed relative to the
                // arena's player spawn position.
                EnemiesGroupsSpawner.Config spawnerConfig = enemyGroupsSpawnerConfigs.FirstOrDefault();
                if (spawnerConfig != null)
                {
                    levelInstance.Arena.EnemySpawner.PrespawnGroup(spawnerConfig, levelInstance.Arena.PlayerSpawnPosition);
                }
            }
            
            // The boss is prespawned whatever the checkpoint is.
            LevelFlowSegmentContainer bossSegmentContainer = levelInstance.Timeline.Segments.FirstOrDefault(x => x.SegmentType == LevelFlowSegmentType.BossFight);
            if (bossSegmentContainer != null)
            {
                bossSegmentContainer.BossFightSegment.PrespawnBoss();
            }
        }

        CommonScenarioUtility.ConfigurePlayerCombatForLevel(this, levelsManager, combatManager);

        // With a landing animation, the instance transition is handed to the spawn timeline.
        // Without one, it runs at once.
        Action additionalOnTransitionAction = null;
        if (!skipLandingAnimation)
        {
            additionalOnTransitionAction = () => levelInstance.PerformTransition(onTransition);
        }
        else
        {
            levelInstance.PerformTransition(onTransition);
        }
        
        PlayTimeline(levelInstance, this, previousLevel, onFinished, additionalOnTransitionAction, beatEvent, isRestart, segmentCheckpointIndex);
    }

    /// <summary>
    /// Places the camera 20 units back along the template's virtual camera view, shows the
    /// background instantly, and pulses every NeonPulse, including inactive ones. Missing light
    /// settings fall back to directional light only. It works on the template, not the live clone.
    /// </summary>
    public override void PrepareForRender(Camera renderCamera, BackgroundController backgroundController)
    {
        ShadowUtils.customShadowVolumeCenter = transform;
        
        renderCamera.transform.SetPositionAndRotation(levelTemplate.transform.position + levelTemplateArena.VCam.transform.rotation * Vector3.back * 20.0f, levelTemplateArena.VCam.transform.rotation);
        
        backgroundDefinition.ShowInstant(backgroundController, new BackgroundSwitchContext(Vector2.up));

        NeonPulse[] pulses = levelTemplate.GetComponentsInChildren<NeonPulse>(true);
        foreach (NeonPulse pulse in pulses)
        {
            pulse.Pulse();
        }
        
        if (lightSettings == null)
        {
            lightController.ShowOnlyDirectionalLight();
        }
        else
        {
            lightSettings.Apply(lightController);
        }
    }

    public override void Unload()
    {
        // OnUnload still fires when no instance is loaded.
        if (levelInstance != null)
        {
            // The spawn timeline is stopped before the flow player is cancelled and the clone is
            // destroyed.
            timelinePlayer.Stop();
            
            if (levelFlowTimelinePlayer != null)
            {
                levelFlowTimelinePlayer.Cancel();
            }
            
            combatManager = null;
            
            levelInstance.Destroy();
            levelInstance = null;
            
            // Both contexts are cleared, and the next Load installs new ones.
            loadLevelContext = null;
            localLoadLevelContext = null;
        }

        OnUnload?.Invoke();
    }

    /// <summary>
    /// Needs a flow player and a level not yet reported finished. A null context counts as not
    /// finished.
    /// </summary>
    public bool CanRestartLevel()
    {
        return levelFlowTimelinePlayer != null && (loadLevelContext == null || loadLevelContext.Finished == false);
    }

    /// <summary>
    /// Requires that at least one checkpoint has been reached, meaning index 0 or more.
    /// </summary>
    private bool CanRestartToCheckpoint()
    {
        return localLoadLevelContext.SegmentCheckpointIndex >= 0 && (loadLevelContext == null || loadLevelContext.Finished == false);
    }
    
    /// <summary>
    /// Tears down combat, the spawn timeline, UI, dialogue, the objective, the flow and all
    /// enemies, then respawns with no previous level and isRestart set. Clearing Completed first
    /// lets the completion notice be sent again.
    /// </summary>
    private void RestartLevel(int segmentCheckpointIndex)
    {
        localLoadLevelContext.ClearCompleted();
        
        combatManager.Player.GetComponent<Player>().CharacterActions.InterruptAllActions();
        combatManager.Player.GetComponent<Player>().CharacterActions.InterruptAllActions();
        
        combatManager.Restart();
        
        timelinePlayer.Stop();

        Singleton<GameplayManager>.GetInstance().GameplayUI.ChallengeFailedUI.Hide();
        Singleton<GameplayManager>.GetInstance().DialogueManager.CancelDialogue();
        Singleton<GameplayManager>.GetInstance().ObjectiveManager.CancelCurrentObjective();
        gameplayUI.GameplayUIController.Restart();
        
        levelFlowTimelinePlayer.Cancel();

        levelInstance.Arena.Cancel();
        
        levelInstance.Arena.EnemySpawner.KillCurrentEnemies();
        
        // Iterates a copy of the registered enemies, so the registry can change while each enemy
        // despawns.
        foreach (EnemyController enemyController in combatManager.RegisteredEnemies.ToList())
        {
            enemyController.Despawn();
        }

        // In boss levels the song restarts at once without fade, or stops when there is no
        // override.
        if (Timeline.Segments.Any(x => x.SegmentType == LevelFlowSegmentType.BossFight))
        {
            PlaySong(0f, true, false);
        }

        SpawnLevelAndPlay(null, loadLevelContext.NotifyFinished, loadLevelContext.OnTransitionRef, false, true, segmentCheckpointIndex);

        // The screen is shown covered and then transitions in, hiding the respawn.
        Singleton<ScreenTransitionsManager>.GetInstance().ShowCovered();
        Singleton<ScreenTransitionsManager>.GetInstance().TransitionIn();
    }
    
    private void PlayTimeline(DefaultLevelInstance levelInstance, DefaultLevel currentLevel, Level previousLevel, Action onFinished, Action performLevelTransition, ActionReference beatEvent, bool isRestart, int segmentCheckpointIndex = -1)
    {
        // Replaces the stored timelinePlayer with the new one before playing it.
        timelinePlayer = CreateDefaultTimeline(levelInstance, currentLevel, previousLevel, onFinished, performLevelTransition, beatEvent, segmentCheckpointIndex, isRestart);

        timelinePlayer.Play();
    }

    /// <summary>
    /// Before a flow player exists, all authored segments are returned; before the flow starts, all
    /// of the flow player's segments. Otherwise it returns the current segment and those after it;
    /// for example, with 4 segments and current index 2, it returns segments 2 and 3.
    /// </summary>
    public IReadOnlyList<LevelFlowSegmentContainer> GetUncompletedSegments()
    {
        if (levelFlowTimelinePlayer == null)
        {
            return timeline.Segments.ToList();
        }
        
        if (levelFlowTimelinePlayer.CurrentSegmentIndex < 0)
        {
            return levelFlowTimelinePlayer.TimelineSegments.ToList();
        }
        
        return levelFlowTimelinePlayer.TimelineSegments.Skip(levelFlowTimelinePlayer.CurrentSegmentIndex).ToList();
    }
    
    public bool StartedLevelFlow()
    {
        // True once the flow player has entered its first segment.
        return levelFlowTimelinePlayer != null && levelFlowTimelinePlayer.CurrentSegmentIndex >= 0;
    }

    /// <summary>
    /// Disables the player, and despawns them when despawnOnStart is set, then queues four steps in
    /// order: the challenge notice, the spawn actions on beats, enabling the player, and the flow
    /// from the checkpoint.
    /// </summary>
    private TimelinePlayer CreateDefaultTimeline(DefaultLevelInstance levelInstance, DefaultLevel currentLevel, Level previousLevel, Action onFinished, Action performLevelTransition, ActionReference beatEvent, int segmentCheckpointIndex, bool isRestart)
    {
        CommonScenarioUtility commonScenarioUtility = GetComponentInParent<CommonScenarioUtility>();

        GameplayManager gameplayManager = Singleton<GameplayManager>.GetInstance(); 
        GameplayUI gameplayUI = gameplayManager.GameplayUI;
        DialogueManager dialogueManager = gameplayManager.DialogueManager;
        Player player = combatManager.Player.GetComponent<Player>();

        commonScenarioUtility.SetDependencies(combatManager, dialogueManager, gameplayUI, gameplayManager, beatEvent);
        if (despawnOnStart)
        {
            player.FX.DespawnInstant();
        }

        commonScenarioUtility.DisablePlayer(player);
        
        gameplayUI.GameplayUIController.UnrequireStatusUI();

        Arena arena = levelInstance.Arena;
        
        TimelinePlayer timelinePlayer = new TimelinePlayer();
        BeatSystem beatSystem = GameManager.Instance.RhythmContext.BeatSystem;
        // Adapter that adds and removes a callback on the beat system's OnBeat, for use by
        // BeatsTimelineAction.
        ActionReference transitionBeatEvent = new ActionReference(
            a =>
            {
                beatSystem.OnBeat += a;
            },
            a =>
            {
                beatSystem.OnBeat -= a;
            });

        bool isSegmentCheckpointRestart = segmentCheckpointIndex >= 0;
        // ElementAtOrDefault returns null for -1, and the short-circuit below keeps that null from
        // being dereferenced when there is no checkpoint.
        LevelFlowSegmentContainer checkpointSegment = levelInstance.Timeline.Segments.ElementAtOrDefault(segmentCheckpointIndex);
        // Uses the combat checkpoint's own spawnpoint when one is set. Otherwise it uses the
        // arena's default spawn point.
        Transform spawnpoint = isSegmentCheckpointRestart && checkpointSegment.SegmentType == LevelFlowSegmentType.CombatSegment && checkpointSegment.CombatSegment.CheckpointSpawnpoint != null
                                ? checkpointSegment.CombatSegment.CheckpointSpawnpoint
                                : levelInstance.Arena.PlayerSpawnPoint;
        
        Action[] transitionActions = levelInstance.CreateSpawnSequence(
            levelInstance, spawnpoint, performLevelTransition, () =>
            {
                // Unloads the previous level from within the spawn sequence. On restarts
                // previousLevel is null, so nothing is unloaded.
                if (previousLevel != null)
                {
                    gameplayManager.LevelsPlayer.UnloadLevel(previousLevel);
                }
            });

        // On a checkpoint restart the player is placed directly at the spawnpoint, and
        // interactions are disabled only when the checkpoint is a combat segment.
        if (isSegmentCheckpointRestart)
        {
            levelInstance.PutPlayerAtSpawnPoint(spawnpoint);
            if (checkpointSegment.SegmentType == LevelFlowSegmentType.CombatSegment)
            {
                levelInstance.EnvironmentInteractionsContext.DisableInteractions();
            }
            checkpointSegment.CombatSegment.OnCheckpointLoaded.Perform(null, null);
        }
        
        timelinePlayer.AppendTimelineAction(new CallbackTimelineAction(() => gameplayManager.NotifyTimeToShowChallenge(this)));

        // On a first play with a challenge available, an empty action is inserted at index 1. For
        // example, [A, B, C] becomes [A, empty, B, C].
        if (gameplayManager.IsChallengeAvailable(this, out Keychain _) && isRestart == false)
        {
            List<Action> transitionActionsList = transitionActions.ToList();
            transitionActionsList.Insert(1, () => {});
            transitionActions = transitionActionsList.ToArray();
        }
        
        timelinePlayer.AppendTimelineAction(new BeatsTimelineAction(transitionBeatEvent, transitionActions));
        timelinePlayer.AppendTimelineAction(new CallbackTimelineAction(() => commonScenarioUtility.EnablePlayer(player)));

        // The flow starts at segmentCheckpointIndex, which is -1 when starting fresh.
        timelinePlayer.AppendTimelineAction(new CallbackTimelineAction(() => PerformCustomizableTimeline(segmentCheckpointIndex)));

        return timelinePlayer;
    }

    /// <summary>
    /// On each segment start, combat and boss segments are recorded as checkpoints. When a segment
    /// finishes with no combat or boss segments after it, the level is marked completed.
    /// </summary>
    private void PerformCustomizableTimeline(int startingSegmentIndex)
    {
        levelFlowTimelinePlayer.Play(
            (segmentType, segmentIndex) =>
            {
                if (segmentType == LevelFlowSegmentType.CombatSegment
                    || segmentType == LevelFlowSegmentType.BossFight)
                {
                    localLoadLevelContext.NotifyCheckpointReached(segmentIndex);
                }
                
                // Skip(segmentIndex) includes the current segment, while the finish handler uses
                // segmentIndex + 1 to exclude it. For example, with [Combat, Dialogue, End],
                // starting index 1 notifies the instance, and finishing index 0 marks the level
                // completed.
                if (levelFlowTimelinePlayer.TimelineSegments.Skip(segmentIndex).None(x => x.SegmentType == LevelFlowSegmentType.CombatSegment
                                                                                        || x.SegmentType == LevelFlowSegmentType.BossFight))
                {
                    levelInstance.NotifyNoMoreCombatSegments();
                }
            }, 
            (segmentType, segmentIndex) =>
            {
                if (levelFlowTimelinePlayer.TimelineSegments.Skip(segmentIndex+1).None(x => x.SegmentType == LevelFlowSegmentType.CombatSegment
                                                                                            || x.SegmentType == LevelFlowSegmentType.BossFight))
                {
                    MarkLevelCompleted();
                }
            }, startingSegmentIndex);
    }

    #region Navmesh generation
    
    /// <summary>
    /// The template's arena. Configure copies its values into the template, and PrepareForRender
    /// reads its virtual camera.
    /// </summary>
    [SerializeField]
    private Arena levelTemplateArena;

    /// <summary>
    /// Activates the object temporarily and adds a NavMeshSurface over child physics colliders on
    /// the ground layer with a voxel size of 0.1. Destructibles become carving obstacles, and
    /// wall-proximity areas are added before the build. The previous active state is restored
    /// afterwards.
    /// </summary>
    public GenerateNavMeshResult GenerateNavmesh_ProcessScene(DefaultLevelsData defaultLevelsData)
    {
        bool selfLastState = gameObject.activeSelf;
        gameObject.SetActive(true);
        NavMeshSurface navMeshSurface = this.AddComponent<NavMeshSurface>();
        navMeshSurface.transform.localPosition = Vector3.zero;
        navMeshSurface.collectObjects = CollectObjects.Children;
        navMeshSurface.layerMask = defaultLevelsData.GroundLayer;
        navMeshSurface.useGeometry = NavMeshCollectGeometry.PhysicsColliders;
        navMeshSurface.navMeshData = new NavMeshData(navMeshSurface.agentTypeID);
        navMeshSurface.overrideVoxelSize = true;
        navMeshSurface.voxelSize = .1f;


        // Destructibles' colliders are recorded so that the wall pass below skips them.
        HashSet<Collider> collidersUsedInNavigation = new HashSet<Collider>();
        foreach (DestructibleObject componentsInChild in gameObject.GetComponentsInChildren<DestructibleObject>())
        {
            Collider[] collidersInChildrens = componentsInChild.GetComponentsInChildren<Collider>();
            foreach (Collider collider in collidersInChildrens)
            {
                collidersUsedInNavigation.Add(collider);
            }
            
            // Only destructibles with at least one enabled, non-trigger collider get a carving
            // obstacle.
            if (collidersInChildrens.Any(x => x.enabled && x.isTrigger == false))
            {
                var navMeshObstacle = componentsInChild.AddComponent<NavMeshObstacle>();
                navMeshObstacle.carving = true;
                navMeshObstacle.carvingMoveThreshold = 1;
                navMeshObstacle.carveOnlyStationary = true;
            }
        }

        // Direct children whose names contain any keyword, ignoring case, count as walls. For
        // example, "North_Wall_01" matches "wall".
        string[] keywordsUsedInWallDetection = new string[] { "building", "wall", "border", "props" };
        foreach (var disableObject in Enumerable.Range(0, transform.childCount)
                     .Select(i => transform.GetChild(i))
                     .Where(x => keywordsUsedInWallDetection.Any(keyword => x.transform.name.Contains(keyword, StringComparison.InvariantCultureIgnoreCase)))
                     .ToList())
        {
            // Keeps only colliders whose layer is part of GroundLayer.
            var colliders = disableObject.GetComponentsInChildren<Collider>().Where(x => LayerMaskUtils.ContainsLayer(defaultLevelsData.GroundLayer, x.gameObject.layer));
            foreach (Collider c in colliders)
            {
                if (collidersUsedInNavigation.Contains(c))
                    continue;
                // Each wall collider gets two areas: a wider one of 3 by 0.2 by 3 and a narrower
                // one of 1.8 by 0.2 by 1.8, each with its own area index.
                NavigationLevelUtils.AddProximityArea(c, defaultLevelsData.CloseToWallAreaIndex, new Vector3(3, 0.2f, 3));
                NavigationLevelUtils.AddProximityArea(c, defaultLevelsData.ReallyCloseToWallAreaIndex, new Vector3(1.8f, 0.2f, 1.8f));
            }

            
        }
        navMeshSurface.BuildNavMesh();
        // Only the active state is restored, and the NavMeshSurface stays on the object.
        gameObject.SetActive(selfLastState);
        var result = new GenerateNavMeshResult(navMeshSurface.navMeshData);
        return result;
    }

    /// <summary>
    /// Uses the same activate-then-restore pattern and merges meshes found under children matched
    /// by "prop", "building" or "floor".
    /// </summary>
    public void MergeMeshes_ProcessScene(LevelMeshMerger meshMerger)
    {
        bool selfLastState = gameObject.activeSelf;
        gameObject.SetActive(true);
        var searchResult = meshMerger.SearchByChildNames(this.transform, new[] { "prop", "building", "floor" });
        meshMerger.Merge(this.transform, searchResult);
        gameObject.SetActive(selfLastState);
    }

    #endregion

    /// <summary>
    /// Per-load checkpoint and completion state, where -1 means no checkpoint has been reached yet.
    /// </summary>
    public class LocalLoadLevelContext
    {
        public int SegmentCheckpointIndex { get; private set; } = -1;
        public int FirstReachedCheckpoint { get; private set; } = -1;
        public bool ShownBossQteTutorial { get; private set; } = false;

        public bool Completed { get; private set; }

        /// <summary>
        /// SegmentCheckpointIndex only moves forward, and FirstReachedCheckpoint is set on the
        /// first call only. For example, calls with 2, 1 and then 4 give checkpoints 2, 2 and 4,
        /// while the first stays 2.
        /// </summary>
        public void NotifyCheckpointReached(int segmentIndex)
        {
            if (segmentIndex > SegmentCheckpointIndex)
            {
                SegmentCheckpointIndex = segmentIndex;             
            }
            
            if (FirstReachedCheckpoint == -1)
            {
                FirstReachedCheckpoint = SegmentCheckpointIndex;
            }
        }

        public void NotifyBossTutorialShown()
        {
            ShownBossQteTutorial = true;
        }

        public void MarkCompleted()
        {
            Completed = true;
        }
        
        public void ClearCompleted()
        {
            Completed = false;
        }
    }

    /// <summary>
    /// Guarded by Completed, so the manager is notified once per run until RestartLevel clears the
    /// flag.
    /// </summary>
    private void MarkLevelCompleted()
    {
        if (localLoadLevelContext.Completed) return;
        
        localLoadLevelContext.MarkCompleted();
        Singleton<GameplayManager>.GetInstance().NotifyLevelConsideredCompleted(this);
    }

    /// <summary>
    /// Goes through SourceLevel so that calls on a clone reach the source. Nothing happens when the
    /// source's flow player is null.
    /// </summary>
    public void RequestBossSpawn()
    {
        SourceLevel.levelFlowTimelinePlayer?.RequestBossSpawn();
    }

    public void MarkLevelCompleted_UE()
    {
        MarkLevelCompleted();
    }
}
