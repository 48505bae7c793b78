/*
 * Drives a non-combat level's lifecycle: configuring a hidden template, cloning it into a live
 * instance, and scripting beat-aligned spawn and despawn sequences around it. Load records the
 * level context and calls SpawnLevelAndPlay, which places the clone, hides the player, plays a
 * beat-timed spawn sequence and then hands control to a level-flow player built from the
 * template's timeline. Restart replays the same spawn path at the old instance's position. The
 * exit handler records the exit direction and calls NotifyFinished on the load context once its
 * despawn sequence ends. The fields levelInstance, timelinePlayer, levelFlowTimelinePlayer and
 * loadLevelContext are shared across these calls, so Load must run before any restart or exit.
 */
using DG.Tweening;
using LevelFlow;
using System;
using UnityEngine;
using UnityEngine.Localization;
using UnityEngine.Rendering.Universal;
using UnityEngine.Serialization;
using MibeNo.MovementSystems;

public class CasualLevel : Level
{
    [SerializeField] private SegmentedSong songOverride;
    public SegmentedSong SongOverride => songOverride;

    [Header("Transition")]
    [SerializeField] private bool useFadeExitTransition = false;
    [SerializeField] private float fadeExitTransitionMessageDuration = 2f;
    [SerializeField] private LocalizedString fadeExitTransitionMessage = null;

    [Header("Scenario")]
    [SerializeField] private LevelCustomEvent onLevelStart = null;
    [SerializeField] private LevelFlow.LevelFlowTimeline timeline = null;
    [SerializeField] private LevelTransitions levelTransitions;
    [SerializeField] private LightController lightController;
    /// <summary>
    /// Inactive prototype that is cloned for each play; it is created on demand in Configure when
    /// none is assigned.
    /// </summary>
    [SerializeField] private CasualLevelInstance levelTemplate;

    private LevelsManager levelsManager;
    private GameplayUI gameplayUI;

    /// <summary>
    /// The live clone, replaced on every spawn and destroyed on Unload.
    /// </summary>
    private CasualLevelInstance levelInstance = null;
    private LoadLevelContext loadLevelContext = null;
    private TimelinePlayer timelinePlayer = null;
    private LevelFlow.LevelFlowTimelinePlayer levelFlowTimelinePlayer = null;

    private const string LogicFoldoutTitle = "Logic";

    public override void Configure(LevelsManager levelsManager, LevelsPlayer levelsPlayer,
        LevelTransitions levelTransitions, LightController lightController,
        LevelsManager.IPreparationContextHandle preparationContextHandle)
    {
        this.levelTransitions = levelTransitions;
        this.lightController = lightController;
        this.levelsManager = levelsManager;

        // The object is active only while it is being configured and ends inactive, so a component
        // added here gets its Awake before Configure runs on it.
        gameObject.SetActive(true);

        if (levelTemplate == null)
        {
            levelTemplate = gameObject.AddComponent<CasualLevelInstance>();
        }

        levelTemplate.Configure(levelTransitions, onLevelStart);
        levelTemplate.EnvironmentInteractionsContext.Configure(levelTemplate.gameObject);
        levelTemplate.Timeline = timeline;

        if (useFadeExitTransition)
        {
            levelsPlayer.SetFadeTransition(this, fadeExitTransitionMessage, fadeExitTransitionMessageDuration);
        }

        gameObject.SetActive(false);
    }

    public override void Load(LoadLevelContext loadLevelContext, bool instantTransition)
    {
        this.loadLevelContext = loadLevelContext;
        // The lambdas read fields when they are invoked, so restart checks always see the current
        // level-flow player rather than the one that existed at load time.
        loadLevelContext.SetRestartBehaviour(new LevelRestartBehaviour(
            () => CanRestart(), () => Restart()));

        gameplayUI = GameplayManager.GetInstance().GameplayUI;
        GameplayManager.GetInstance().GameplayLogic.MusicDirector.StartCasualSong(this);

        // A first load is never a restart, so the new instance is placed from the previous level's
        // exit direction.
        SpawnLevelAndPlay(loadLevelContext.PreviousLevel, loadLevelContext.NotifyFinished, loadLevelContext.OnTransitionRef, instantTransition, false);
    }

    /// <summary>
    /// Restart is allowed only once the level-flow player has been created by the spawn sequence
    /// and is still running.
    /// </summary>
    private bool CanRestart()
    {
        return levelFlowTimelinePlayer != null && levelFlowTimelinePlayer.InProgress;
    }

    /// <summary>
    /// Ongoing dialogue, objectives, UI and the flow timeline are stopped before respawning, so
    /// none of them outlives the instance it belongs to.
    /// </summary>
    private void Restart()
    {
        GameplayManager.GetInstance().DialogueManager.CancelDialogue();
        GameplayManager.GetInstance().ObjectiveManager.CancelCurrentObjective();
        gameplayUI.GameplayUIController.Restart();
        levelFlowTimelinePlayer.Cancel();

        // The respawn is instant and reuses the old position, and the screen is then covered and
        // revealed so the swap is not seen.
        SpawnLevelAndPlay(loadLevelContext.PreviousLevel, loadLevelContext.NotifyFinished, loadLevelContext.OnTransitionRef, true, true);
        ScreenTransitionsManager.GetInstance().ShowCovered();
        ScreenTransitionsManager.GetInstance().TransitionIn();
    }

    /// <summary>
    /// Destroys any previous instance, clones the template, positions and activates it, wires its
    /// exit handler and queues the spawn sequence on the next beat. Player control returns only in
    /// the final callback.
    /// </summary>
    private void SpawnLevelAndPlay(Level previousLevel, Action onFinished, ActionReference beatEvent, bool instantTransition,
        bool isRestart)
    {
        // The old reference is kept so that a restart can put the new clone exactly where the
        // destroyed one stood.
        var toDestroy = levelInstance;

        if (levelInstance != null)
        {
            levelInstance.Destroy();
        }

        var levelsManager = GameManager.Instance.LevelsManager;

        // Shared scenario helpers come from a parent object and are given the current combat
        // manager, UI and gameplay manager before any sequence is built.
        var commonScenarioUtility = GetComponentInParent<CommonScenarioUtility>();
        commonScenarioUtility.SetCombatManager(GameplayManager.GetInstance().CombatManager);
        commonScenarioUtility.SetGameplayUI(GameplayManager.GetInstance().GameplayUI);
        commonScenarioUtility.SetGameplayManager(GameplayManager.GetInstance());

        var player = GameplayManager.GetInstance().CombatManager.Player.GetComponent<Player>();

        var rhythmContext = GameManager.Instance.RhythmContext;
        var musicController = rhythmContext.MusicController;
        musicController.SetMusicMode(MusicMode.Idle);
        commonScenarioUtility.DisablePlayer(player);
        player.FX.DespawnInstant();

        levelInstance = Instantiate(levelTemplate, levelTemplate.transform.parent);

        // This offset places the main room, not the root, at the target position; for example,
        // with the room at root + (10,0,0) and a target of (50,0,0), the root goes to (40,0,0).
        var levelToRoomOffset = levelInstance.MainRoom.transform.position - levelInstance.transform.position;
        levelInstance.transform.position = isRestart
            ? toDestroy.transform.position
            : levelTransitions.GetPositionForNextLevel(loadLevelContext.PreviousLevelExitDirection) - levelToRoomOffset;

        levelInstance.gameObject.SetActive(true);

        levelInstance.StartLevel(lightController);
        // Each spawn subscribes on its own fresh instance; on exit, a new timeline plays the
        // despawn on the beat, and its end callback turns off room cameras before reporting the
        // exit direction and finishing.
        levelInstance.OnExitRequested += levelExitDirection =>
        {
            commonScenarioUtility.DisablePlayer(player);

            GameplayManager.GetInstance().DialogueManager.CancelDialogue();
            GameplayManager.GetInstance().ObjectiveManager.CancelCurrentObjective();

            if (timelinePlayer != null)
            {
                timelinePlayer.Stop();
            }

            timelinePlayer = new TimelinePlayer();

            var despawnSequence = commonScenarioUtility.CreateDespawnSequence(null, () =>
            {
                foreach (var room in levelInstance.Rooms)
                {
                    room.DeactivateCamera();
                }
                
                // The exit direction must be stored before NotifyFinished, because the next level
                // positions itself from PreviousLevelExitDirection.
                loadLevelContext.LoadedLevelExitDirection = levelExitDirection;
                loadLevelContext.NotifyFinished();
            });

            timelinePlayer.AppendTimelineAction(new BeatsTimelineAction(beatEvent, despawnSequence));
            timelinePlayer.Play();
        };
        GameplayManager.GetInstance().LevelInstance = levelInstance.gameObject;

        Action onSpawnCasualLevel = null;

        // With an instant transition the player is loaded straight away; otherwise loading is
        // deferred to the spawn sequence through onSpawnCasualLevel, which stays null in the
        // instant case.
        if (instantTransition)
        {
            levelInstance.LoadPlayer(GameplayManager.GetInstance().Player);
        }
        else
        {
            onSpawnCasualLevel = () => { levelInstance.LoadPlayer(GameplayManager.GetInstance().Player); };
        }

        timelinePlayer = new TimelinePlayer();
        player.Dash.Interrupt();

        // The final callback switches the player to the casual model and input mode, hides
        // indicators and fires the level-start event.
        var triggerSequence = commonScenarioUtility.CreateCasualLevelSpawnSequence(previousLevel, levelInstance,
            onSpawnCasualLevel, () =>
            {
                player.ModelController.SetCasualModel();
                player.ActionsController.SetInputMode(CharacterActionsController.PlayerCharacterInputMode.Casual);
                player.FX.HideIndicators();

                levelInstance.OnLevelStart.Perform();
            });

        timelinePlayer.AppendTimelineAction(new BeatsTimelineAction(beatEvent, triggerSequence));
        // This runs after the beat-aligned spawn action in the same timeline, so the player is
        // enabled and the flow timeline starts only once spawning is complete.
        timelinePlayer.AppendTimelineAction(new CallbackTimelineAction(() =>
        {
            commonScenarioUtility.EnablePlayer(player);
            levelFlowTimelinePlayer = levelInstance.gameObject.AddComponent<LevelFlow.LevelFlowTimelinePlayer>();
            // The flow player reports completion through NotifyFinished and is given callbacks to
            // turn environment interactions off and on.
            levelFlowTimelinePlayer.Configure(levelInstance.Timeline.Segments, this, null, null, loadLevelContext.NotifyFinished,
                levelInstance.EnvironmentInteractionsContext.DisableInteractions,
                levelInstance.EnvironmentInteractionsContext.EnableInteractions);
            levelFlowTimelinePlayer.Play();
        }));

        timelinePlayer.Play();
    }

    public override void Unload()
    {
        if (timelinePlayer != null)
        {
            timelinePlayer.Stop();
        }

        if (levelInstance != null)
        {
            levelInstance.Destroy();
            levelInstance = null;
        }
    }

    /// <summary>
    /// Stages the template, not a live instance, for a render: camera, background, neon and lights
    /// all come from the template's main room.
    /// </summary>
    public override void PrepareForRender(Camera renderCamera, GameplayBackgrounds.BackgroundController backgroundController)
    {
        var room = levelTemplate.MainRoom;

        // The camera sits 20 units behind the room along the virtual camera's rotated back axis
        // and uses the same rotation; with an identity rotation that is the room position plus
        // (0,0,-20).
        renderCamera.transform.SetPositionAndRotation(
            room.transform.position + room.VCam.transform.rotation * Vector3.back * 20f,
            room.VCam.transform.rotation);

        if (room.BackgroundDefinition != null)
        {
            room.BackgroundDefinition.ShowInstant(backgroundController,
                new GameplayBackgrounds.BackgroundSwitchContext(Vector2.up));
        }
        else
        {
            backgroundController.HideAllInstant();
        }

        // Passing true includes inactive children, which matters because the template is normally
        // inactive.
        foreach (var neonPulse in levelTemplate.GetComponentsInChildren<NeonPulse>(true))
        {
            neonPulse.Pulse();
        }

        room.CreateLightSettings(lightController).Apply(lightController);
    }
    
    /// <summary>
    /// Merges meshes per room for children whose names match prop, building or floor.
    /// </summary>
    public void MergeMeshes_ProcessScene(LevelMeshMerger meshMerger)
    {
        bool wasActive = gameObject.activeSelf;
        // The object is activated because GetComponentsInChildren without arguments skips inactive
        // objects; its original active state is restored afterwards.
        gameObject.SetActive(true);
        
        var rooms = GetComponentsInChildren<CasualLevelRoom>();

        foreach (var room in rooms)
        {
            meshMerger.Merge(room.transform, meshMerger.SearchByChildNames(room.transform, "prop", "building", "floor"));
        }
        
        gameObject.SetActive(wasActive);
    }
}
