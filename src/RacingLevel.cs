/*
 * Runs a rhythm race as a level. Load registers a camera blend, hooks the pause and dialogue
 * events, disables the time window manager, starts the music, and moves the race manager's object
 * into place through LevelTransitions. It then builds a timeline of a wait, the start dialogue, a
 * popup tutorial, the obstacle sequence, the end dialogue and Finish. Inputs are recomputed every
 * frame while loaded and on each pause or dialogue change. A lost race calls OnDeath, which shows
 * the death menu. Restart rebuilds the timeline without the intro content, and Skip jumps to
 * Finish. Unload reverses Load's registrations.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Cinemachine;
using DG.Tweening;
using NaughtyAttributes;
using ValvaZa.DiscoSamurai.Racing;
using UnityEngine;
using UnityEngine.Video;
using Utility;
using MibeNo.MovementSystems;
using MibeNo;

public class RacingLevel : Level
{
    [SerializeField]
    private RaceLevelConfig raceConfig;
    [SerializeField]
    private LightSettingsSO lightSettings;
    
    #region LOGIC

        private const string LogicFoldoutTitle = "Logic";
        [SerializeField, Foldout(LogicFoldoutTitle)]
        private LevelTransitions levelTransitions;
        [SerializeField, Foldout(LogicFoldoutTitle)]
        private LightController lightController;
        [SerializeField, Foldout(LogicFoldoutTitle)]
        private RaceManager raceManager;
        [SerializeField, Foldout(LogicFoldoutTitle)]
        private RaceWorldConfig raceWorldConfig;
        
    #endregion

    /// <summary>
    /// Set in Load and cleared in Unload. Update treats a non-null value as the level being loaded.
    /// </summary>
    private LoadLevelContext loadLevelContext;
    /// <summary>
    /// Recreated on each Load, so deaths count from zero per load. Restart keeps the count.
    /// </summary>
    private LocalLoadLevelContext localLoadLevelContext;
    
    private TimelinePlayer timelinePlayer;

    public event Action OnLoad;
    public event Action OnUnload;
    public event Action<ActionReference> OnCombatStart;

    private CinemachineVirtualCamera vCam;
    
    /// <summary>
    /// A blend from any camera into this level's virtual camera. Load adds it to the brain, and
    /// Unload and OnDestroy remove it.
    /// </summary>
    CinemachineBlenderSettings.CustomBlend customCameraBlend;

    /// <summary>
    /// Set by Finish. While true, restarting is refused, and Unload uses it to decide whether to
    /// re-enable the time window manager.
    /// </summary>
    private bool levelFinished;
    
    /// <summary>
    /// Unloads the previous level 0.6 s after it is hidden. Unload completes it early.
    /// </summary>
    private Tween delayedUnloadPreviousLevelTween;

    /// <summary>
    /// A separate race built only between PrepareForRender and CleanUpAfterRender, and null
    /// otherwise.
    /// </summary>
    private Race raceForRender;

    private void OnDestroy()
    {
        if (Camera.main != null)
        {
            var cBrain = Camera.main.GetComponent<CinemachineBrain>();
            cBrain.m_CustomBlends.m_CustomBlends = cBrain.m_CustomBlends.m_CustomBlends.Except(customCameraBlend).ToArray();
        }
    }

    /// <summary>
    /// The camera search includes inactive children, since Load activates this object only later.
    /// </summary>
    public override void Configure(LevelsManager levelsManager, LevelsPlayer levelsPlayer, LevelTransitions levelTransitions, LightController lightController, LevelsManager.IPreparationContextHandle preparationContextHandle)
    {
        this.levelTransitions = levelTransitions;
        this.lightController = lightController;
        
        vCam = GetComponentInChildren<CinemachineVirtualCamera>(true);
    }

    /// <summary>
    /// Schedules the chapter song to start timeLeft seconds after the current frame's DSP time,
    /// with its intro, without muting the current song.
    /// </summary>
    public override void NotifyChapterStartSoon(float timeLeft)
    {
        var songConfig = new FadeableSegmentedSongPlayer.SongStartConfig
                         {
                             FadeConfig = new FadeableSegmentedSongPlayer.FadeConfig
                                          {
                                              MuteCurrent = false
                                          },
                             StartDspTime = SmoothDSP.ValueOnFrameStart + timeLeft,
                             StartWithIntro = true,
                         };
        Singleton<GameplayManager>.GetInstance().GameplayLogic.MusicDirector.StartSong(this, Chapter.Song, false, songConfig);
    }

    public override void Load(LoadLevelContext loadLevelContext, bool instantTransition)
    {
        var cBrain = Camera.main.GetComponent<CinemachineBrain>();
        // A 0.6 s custom blend that reuses a copy of the brain's default curve keys.
        customCameraBlend = new CinemachineBlenderSettings.CustomBlend
                            {
                                m_Blend = new CinemachineBlendDefinition(CinemachineBlendDefinition.Style.Custom, 0.6f)
                                          {
                                              m_CustomCurve = new AnimationCurve(cBrain.m_DefaultBlend.m_CustomCurve.keys)
                                          },
                                m_From = CinemachineBlenderSettings.kBlendFromAnyCameraName,
                                m_To = vCam.Name
                            };

        localLoadLevelContext = new LocalLoadLevelContext();
        
        // Append with ToArray replaces the array. Unload and OnDestroy take the blend out again
        // with Except.
        cBrain.m_CustomBlends.m_CustomBlends = cBrain.m_CustomBlends.m_CustomBlends.Append(customCameraBlend).ToArray();
        
        gameObject.SetActive(true);

        levelFinished = false;
        
        // Every registered virtual camera drops to priority 0 before this level's camera is added
        // further down.
        foreach (var vCamItem in Singleton<GameplayManager>.GetInstance().VCams)
        {
            vCamItem.Priority = 0;
        }

        raceManager.SetRhythmContext(GameManager.Instance.RhythmContext);
        raceManager.SetGameplayUI(Singleton<GameplayManager>.GetInstance().GameplayUI);

        var streetsChapter = GameManager.Instance.StreetsChapter;

        // Player customization applies only when a streets chapter exists and this chapter's index
        // is at or past it.
        raceManager.SetApplyPlayerCustomization(streetsChapter != null && Chapter.Index >= streetsChapter.Index);

        // Applies the current pause state once before subscribing to later changes.
        OnGameplayPauseChange(Singleton<GameplayManager>.GetInstance().Paused);
        Singleton<GameplayManager>.GetInstance().OnPauseChange += OnGameplayPauseChange;

        Singleton<GameplayManager>.GetInstance().GameplayUI.DialogueUI.OnShow += DialogueUI_OnChange;
        Singleton<GameplayManager>.GetInstance().GameplayUI.DialogueUI.OnHide += DialogueUI_OnChange;

        // We need to provide custom behaviour for rhythm checker calibrator until the race ends.
        GameManager.Instance.RhythmContext.TimeWindowManager.enabled = false;

        Singleton<GameplayManager>.GetInstance().RhythmContext.MusicController.SetMusicMode(MusicMode.LightCombat);
        
        Singleton<GameplayManager>.GetInstance().GameplayLogic.MusicDirector.StartSong(this, Chapter.Song, false);

        var player = Singleton<GameplayManager>.GetInstance().CombatManager.Player.GetComponent<Player>();
        
        // Two sources are registered. Finish removes only the movement one, and Unload removes
        // both.
        player.ActionsController.RegisterInactivitySource(playerInactivitySource);
        player.CharacterMovement.RegisterInactivitySource(this);

        player.FX.DespawnInstant();
        
        this.loadLevelContext = loadLevelContext;
        // Restart is offered only while the level is unfinished.
        loadLevelContext.SetRestartBehaviour(new LevelRestartBehaviour(() => !levelFinished, Restart));

        loadLevelContext.LoadedLevelExitDirection = Vector3.right;
        
        var levelsPlayer = GameManager.Instance.LevelsPlayer;
        // Places the race object at least 120 units to the right of the previous level, with no
        // background and with this level's lights. PrepareForDestroy runs when the next level is
        // shown. Once the previous level is hidden, a further 0.6 s delay, scaled by
        // Time.timeScale, unloads it.
        levelTransitions.DirectionalMoveAndShow(Vector3.right, new LevelTransitions.Level(raceManager.gameObject, null, lightSettings, 120, onTransitionToNewLevel: raceManager.PrepareForDestroy), () => delayedUnloadPreviousLevelTween = DOVirtual.DelayedCall(0.6f, () => { levelsPlayer.UnloadLevel(loadLevelContext.PreviousLevel); }, false));
        
        Singleton<GameplayManager>.GetInstance().VCams.Add(vCam);
        
        StartTimeline(player);
        
        OnLoad?.Invoke();
    }

    /// <summary>
    /// Load calls this with the intro content, and Restart calls it with
    /// skipStartDialoguesAndTutorials set to drop the start dialogue and popup tutorial.
    /// </summary>
    private void StartTimeline(Player player, bool skipStartDialoguesAndTutorials = false)
    {
        Singleton<GameplayManager>.GetInstance().GameplayUI.DialogueUI.Init();
        
        var scenarioUtility = GetComponentInParent<CommonScenarioUtility>();
        
        scenarioUtility.SetGameplayUI(Singleton<GameplayManager>.GetInstance().GameplayUI);
        scenarioUtility.SetDialogueManager(Singleton<GameplayManager>.GetInstance().DialogueManager);
        scenarioUtility.SetCombatManager(Singleton<GameplayManager>.GetInstance().CombatManager);
        scenarioUtility.SetGameplayManager(Singleton<GameplayManager>.GetInstance());

        // Intensities are added in Low, Medium, High order, each only if flagged, so the array can
        // be empty.
        var intensities = new List<MusicIntensity>();
        if (raceConfig.useLowIntensityMLoops)
        {
            intensities.Add(MusicIntensity.Low);
        }
        if (raceConfig.useMediumIntensityLoops)
        {
            intensities.Add(MusicIntensity.Medium);
        }
        if (raceConfig.useHighIntensityLoops)
        {
            intensities.Add(MusicIntensity.High);
        }
        
        // The race tutorial, when set, is the only lifetime event.
        var raceLifetimeEvents = raceConfig.RaceTutorial == null ? Array.Empty<IRaceLifetimeEvent>() : new[] { raceConfig.RaceTutorial };
        raceManager.StartRace(raceWorldConfig, Chapter.Song, raceConfig.Rows, intensities.ToArray(), raceLifetimeEvents);
        
        var videoPlayer = Singleton<GameplayManager>.GetInstance().TutorialVideoPlayer;

        if (raceConfig.PopupTutorial != null)
        {
            raceConfig.PopupTutorial.PrepareVideoPlayer(videoPlayer);
        }

        timelinePlayer = new TimelinePlayer();
        // Steps run in the order they are appended.
        timelinePlayer.AppendTimelineAction(new WaitTimelineAction(0.5f));

        if (!skipStartDialoguesAndTutorials)
        {
            timelinePlayer.AppendTimelineAction(new ShowDialogueTimelineAction(scenarioUtility, raceConfig.StartDialogue?.CreateDialogue()));
            timelinePlayer.AppendTimelineAction(new TutorialPopupTimelineAction(scenarioUtility, raceConfig.PopupTutorial, videoPlayer));
        }
        
        // A loss calls OnDeath and never completes this step, so the end dialogue and Finish wait
        // until Restart or Skip stops the player.
        timelinePlayer.AppendTimelineAction(new RaceObstaclesSequenceTimelineAction(this, raceManager, raceConfig.RowsPrependInIntro, raceConfig.Rows, OnDeath));
        
        timelinePlayer.AppendTimelineAction(new ShowDialogueTimelineAction(scenarioUtility, raceConfig.EndDialogue?.CreateDialogue()));
        timelinePlayer.AppendTimelineAction(new CallbackTimelineAction(() => Finish(player)));
        
        timelinePlayer.Play();
    }

    private enum RaceState
    {
        InProgress,
        Won,
        Lost,
    }
    
    /// <summary>
    /// Runs the obstacle sequence as a timeline step on raceManager's coroutines, and completes the
    /// step only on a win.
    /// </summary>
    private class RaceObstaclesSequenceTimelineAction : ITimelinePlayerAction
    {
        private readonly Level level;
        private readonly RaceManager raceManager;
        private readonly RaceRowConfig[] introObstaclesSequence;
        private readonly RaceRowConfig[] obstaclesSequence;
        private readonly Action onRaceLost;

        public RaceObstaclesSequenceTimelineAction(Level level, RaceManager raceManager, RaceRowConfig[] introObstaclesSequence, RaceRowConfig[] obstaclesSequence, Action onRaceLost)
        {
            this.level = level;
            this.raceManager = raceManager;
            this.introObstaclesSequence = introObstaclesSequence;
            this.obstaclesSequence = obstaclesSequence;
            this.onRaceLost = onRaceLost;
        }

        public void Play(Action onFinished)
        {
            raceManager.StartCoroutine(PlayLoopCoro(onFinished));
        }

        /// <summary>
        /// The coroutine keeps running after a stop and ends once the race reports a win or a loss.
        /// </summary>
        public void Cancel()
        {

        }

        private IEnumerator PlayLoopCoro(Action onFinished)
        {
            var raceState = RaceState.InProgress;
            // The lost and won callbacks set the local state that the coroutine polls.
            raceManager.StartObstaclesSequence(introObstaclesSequence, obstaclesSequence, Singleton<GameplayManager>.GetInstance().GameplayLogic.MusicDirector.CreateRaceSongConfig(level), () => raceState = RaceState.Lost, () =>raceState = RaceState.Won);

            yield return new WaitWhile(() => raceState == RaceState.InProgress);
            
            if (raceState == RaceState.Lost)
            {
                onRaceLost?.Invoke();
            }
            else if (raceState == RaceState.Won)
            {
                raceManager.PrepareForDestroy();
                onFinished?.Invoke();
            }
            else
            {
                // Unreachable, since the wait above exits only once the state is Lost or Won.
                throw new InvalidOperationException();
            }
        }
    }

    /// <summary>
    /// Reached by the timeline's last step or by Skip. NotifyFinished comes last, after local
    /// cleanup and levelFinished are set.
    /// </summary>
    private void Finish(Player player)
    {
        Singleton<GameplayManager>.GetInstance().GameplayUI.LowerUI.Hide();
        
        // It was changed in PrimitiveExecutor to do undirtying during rhythm race.
        GameManager.Instance.RhythmContext.TimeWindowManager.enabled = true;
                
        player.CharacterMovement.UnregisterInactivitySource(this);
        
        levelFinished = true;
        loadLevelContext.NotifyFinished();
    }

    private void OnGameplayPauseChange(bool paused)
    {
        UpdateRaceInputsState();
    }

    private void DialogueUI_OnChange()
    {
        UpdateRaceInputsState();
    }

    /// <summary>
    /// Runs in addition to the event handlers, so popup changes that raise no event are also
    /// caught.
    /// </summary>
    private void Update()
    {
        if (loadLevelContext != null)
        {
            UpdateRaceInputsState();
        }
    }

    /// <summary>
    /// Inputs are off while paused, while a dialogue is shown, or while a tutorial or demo-finished
    /// popup is active, and on otherwise.
    /// </summary>
    private void UpdateRaceInputsState()
    {
        var gameplayUI = Singleton<GameplayManager>.GetInstance().GameplayUI;
        if (Singleton<GameplayManager>.GetInstance().Paused || gameplayUI.DialogueUI.Shown || gameplayUI.TutorialPopupManager.PopupActive || gameplayUI.DemoFinishedPopupManager.PopupActive)
        {
            raceManager.DisableInputs();
            return;
        }

        raceManager.EnableInputs();
    }

    /// <summary>
    /// Mirrors the lighting rule LevelTransitions uses. It places the render camera at vCam, builds
    /// a fresh race with its input visualiser hidden, and shows the world's background instantly
    /// with an upward context.
    /// </summary>
    public override void PrepareForRender(Camera renderCamera, GameplayBackgrounds.BackgroundController backgroundController)
    {
        if (lightSettings == null)
        {
            lightController.ShowOnlyDirectionalLight();
        }
        else
        {
            lightSettings.Apply(lightController);
        }

        renderCamera.transform.position = vCam.transform.position;

        raceForRender = raceManager.CreateRace(raceWorldConfig);
        raceForRender.GenerateWorld();
        raceForRender.InputsVisualiserSetActive(false);
        
        raceWorldConfig.BackgroundDefinition.ShowInstant(backgroundController, new GameplayBackgrounds.BackgroundSwitchContext(Vector3.up));
    }

    /// <summary>
    /// The visualiser is re-enabled before destruction. Deactivating first hides the object at
    /// once, since Unity defers Destroy to the end of the frame.
    /// </summary>
    public override void CleanUpAfterRender(Camera renderCamera)
    {
        base.CleanUpAfterRender(renderCamera);
        
        raceForRender.InputsVisualiserSetActive(true);
        
        raceForRender.gameObject.SetActive(false);
        Destroy(raceForRender.gameObject);
        raceForRender = null;
    }

    /// <summary>
    /// Stops the timeline before the race is destroyed, then undoes the registrations made in Load.
    /// </summary>
    public override void Unload()
    {
        if (timelinePlayer != null)
        {
            timelinePlayer.Stop();
        }

        raceManager.DestroyRace();
        localLoadLevelContext = null;
        
        // A finished race has re-enabled it in Finish, and the next level, loaded before this one
        // is unloaded, may have disabled it again.
        if (!levelFinished)
        {
            GameManager.Instance.RhythmContext.TimeWindowManager.enabled = true;
        }
        
        // Completing with callbacks runs the pending previous-level unload now rather than after
        // this level is gone.
        if (delayedUnloadPreviousLevelTween.IsActive())
        {
            delayedUnloadPreviousLevelTween.Complete(true);
        }

        var cBrain = Camera.main.GetComponent<CinemachineBrain>();
        // Except removes the blend by equality and also collapses duplicates among the remaining
        // entries.
        cBrain.m_CustomBlends.m_CustomBlends = cBrain.m_CustomBlends.m_CustomBlends.Except(customCameraBlend).ToArray();
        
        Singleton<GameplayManager>.GetInstance().VCams.Remove(vCam);
        
        Singleton<GameplayManager>.GetInstance().CombatManager.Player.GetComponent<Player>().ActionsController.UnregisterInactivitySource(playerInactivitySource);
        Singleton<GameplayManager>.GetInstance().OnPauseChange -= OnGameplayPauseChange;

        Singleton<GameplayManager>.GetInstance().GameplayUI.DialogueUI.OnShow -= DialogueUI_OnChange;
        Singleton<GameplayManager>.GetInstance().GameplayUI.DialogueUI.OnHide -= DialogueUI_OnChange;

        Singleton<GameplayManager>.GetInstance().CombatManager.Player.GetComponent<Player>().CharacterMovement.UnregisterInactivitySource(this);

        loadLevelContext = null;
        
        gameObject.SetActive(false);
        
        OnUnload?.Invoke();
    }

    /// <summary>
    /// Clears the dialogue, objective, UI and death menu, then restarts the song muted and rebuilds
    /// the timeline without the intro dialogue and tutorial.
    /// </summary>
    private void Restart()
    {
        Singleton<GameplayManager>.GetInstance().DialogueManager.CancelDialogue();
        Singleton<GameplayManager>.GetInstance().ObjectiveManager.CancelCurrentObjective();
        Singleton<GameplayManager>.GetInstance().GameplayUI.GameplayUIController.Restart();

        Singleton<GameplayManager>.GetInstance().UnmarkDeathRestartInProgress();
        Singleton<GameplayManager>.GetInstance().GameplayUI.DeathMenu.Close();
        
        GameManager.Instance.RhythmContext.MusicController.ResetPitch();
        GameManager.Instance.RhythmContext.MusicController.Stop();
        
        Singleton<GameplayManager>.GetInstance().GameplayLogic.MusicDirector.StartSong(this, Chapter.Song, true, new FadeableSegmentedSongPlayer.SongStartConfig { Muted = true });

        timelinePlayer.Stop();
        StartTimeline(Singleton<GameplayManager>.GetInstance().CombatManager.Player.GetComponent<Player>(), true);
    }
    
    /// <summary>
    /// Does the same cleanup as Restart but starts the song unmuted and goes straight to Finish
    /// instead of a new timeline.
    /// </summary>
    private void Skip()
    {
        Singleton<GameplayManager>.GetInstance().DialogueManager.CancelDialogue();
        Singleton<GameplayManager>.GetInstance().ObjectiveManager.CancelCurrentObjective();
        Singleton<GameplayManager>.GetInstance().GameplayUI.GameplayUIController.Restart();

        Singleton<GameplayManager>.GetInstance().UnmarkDeathRestartInProgress();
        Singleton<GameplayManager>.GetInstance().GameplayUI.DeathMenu.Close();
        
        GameManager.Instance.RhythmContext.MusicController.ResetPitch();
        GameManager.Instance.RhythmContext.MusicController.Stop();
        
        Singleton<GameplayManager>.GetInstance().GameplayLogic.MusicDirector.StartSong(this, Chapter.Song, true, new FadeableSegmentedSongPlayer.SongStartConfig { Muted = false });

        timelinePlayer.Stop();

        Finish(Singleton<GameplayManager>.GetInstance().Player);
    }
    
    private class LocalLoadLevelContext
    {
        public int DeathCount { get; private set; }

        public void AddDeath()
        {
            DeathCount += 1;
        }
    }

    /// <summary>
    /// Runs on each lost race. The skip behaviour is replaced each time, and its condition turns
    /// true from the sixth death. Example: after five deaths the count is 5 and the condition is
    /// false; after the sixth it is 6 and true.
    /// </summary>
    private void OnDeath()
    {
        localLoadLevelContext.AddDeath();
        loadLevelContext.SetSkipBehaviour(new LevelSkipBehaviour(() => localLoadLevelContext.DeathCount >= 6, Skip));
        
        GameManager.Instance.RhythmContext.MusicController.PitchOut();
        
        Singleton<GameplayManager>.GetInstance().MarkDeathRestartInProgress();
        Singleton<GameplayManager>.GetInstance().GameplayUI.DeathMenu.Show(Restart, Singleton<GameplayManager>.GetInstance().InputsDispatcher, null, Skip);
    }

    /// <summary>
    /// Initialized once per instance and shared across loads, so registering and unregistering
    /// always use the same object.
    /// </summary>
    private CharacterActionsController.InactivitySource playerInactivitySource = new CharacterActionsController.InactivitySource("Racing level");
}
