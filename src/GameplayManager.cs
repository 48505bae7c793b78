/*
 * Coordinates a gameplay session as a singleton: pausing, the death and restart flow, which input
 * actions are active, the cursor, keychain modifiers and level challenges. Start hooks the pause
 * menu, death menu, input manager and player events, and OnDestroy removes the input manager,
 * player and levels player hooks; because Start reads the player, SetPlayer has to run before it.
 * Pause presses only raise a flag that LateUpdate acts on once per frame, and
 * deathRestartInProgress, set when the player dies and cleared by RegularLevelRestart or
 * UnmarkDeathRestartInProgress, blocks pausing and menu restarts in between.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Cinemachine;
using DG.Tweening;
using LevelFlow;
using UnityEngine;
using UnityEngine.Localization;
using UnityEngine.Video;
using MibeNo.MovementSystems;
using Object = UnityEngine.Object;

public class GameplayManager : Singleton<GameplayManager>
{
    [SerializeField]
    private GameplayLogic gameplayLogic;

    [SerializeField]
    private GameplayMenu gameplayMenu;

    [SerializeField]
    private GameplayUI gameplayUI;
    
    [SerializeField]
    private CombatManager combatManager;
    
    [SerializeField]
    private RythmContext rhythmContext;

    [SerializeField]
    private LevelsPlayer levelsPlayer;
    
    [SerializeField]
    private TimeContext timeContext;
    
    [SerializeField]
    private DialogueManager dialogueManager;

    [SerializeField]
    private ObjectiveManager objectiveManager;
    
    [SerializeField]
    private EnemySpawner enemySpawner;

    [SerializeField]
    private VideoPlayer tutorialVideoPlayer;
    
    public HashSet<CinemachineVirtualCamera> VCams = new HashSet<CinemachineVirtualCamera>();

    private Player player;
    private bool paused;
    /// <summary>
    /// Separate inactivity sources let death and pause each register and remove their own hold on
    /// the player's actions without releasing the other's.
    /// </summary>
    private CharacterActionsController.InactivitySource playerDeathInactivitySource = new CharacterActionsController.InactivitySource("GameplayManager player death");
    private CharacterActionsController.InactivitySource pauseInactivitySource = new CharacterActionsController.InactivitySource("GameplayManager pause");
    /// <summary>
    /// True from the player's death until RegularLevelRestart finishes, or while set through
    /// MarkDeathRestartInProgress; blocks pause toggling, device-lost pausing and menu restarts.
    /// </summary>
    private bool deathRestartInProgress;
    
    /// <summary>
    /// Set by the pause input callback and cleared at the end of each LateUpdate, so a press is
    /// handled only in the frame it arrives.
    /// </summary>
    private bool pausePressedThisFrame;

    /// <summary>
    /// Level whose challenge just failed; the retry input restarts only while it is still the
    /// current level, and finishing a level clears it.
    /// </summary>
    private Level retryChallengeLevel;

    /// <summary>
    /// Starts empty so the first SetKeychains has nothing to unapply.
    /// </summary>
    private IReadOnlyList<Keychain> currentKeychains = Array.Empty<Keychain>();

    public Action OnExitToMenu { get; set; }
    public Action OnExitToDesktop { get; set; }
    public Action OnLevelRestart { get; set; }

    public Action OnGameCompleted { get; set; }
    public event Action<Level> OnLevelCompleted;
    
    public Action<bool> OnPauseChange { get; set; }
    public event Action<string> OnSignalSent;
    public event Action OnKeychainsChanged;
    
    public GameplayLogic GameplayLogic => gameplayLogic;
    public RythmContext RhythmContext => rhythmContext;
    public CombatManager CombatManager => combatManager;
    public LevelsPlayer LevelsPlayer => levelsPlayer;
    public DialogueManager DialogueManager => dialogueManager;
    public GameplayUI GameplayUI => gameplayUI;
    public EnemySpawner EnemySpawner => enemySpawner;
    public Player Player => player;
    public ObjectiveManager ObjectiveManager => objectiveManager;

    public IReadOnlyList<Keychain> CurrentKeychains => currentKeychains;
    
    public VideoPlayer TutorialVideoPlayer => tutorialVideoPlayer;
    
    public GameObject LevelInstance { get; set; }

    public InputsDispatcher InputsDispatcher { get; private set; }
    
    public bool Paused => paused;
    
    protected override void OnAwake()
    {
        base.OnAwake();
        // Created in OnAwake so it exists before Start hands it to the InputManager for
        // configuration.
        InputsDispatcher = new InputsDispatcher();
    }

    private void Start()
    {
        Singleton<InputManager>.GetInstance().ConfigureInputsDispatcher(InputsDispatcher);
        
        gameplayMenu.OnContinue += () =>
        {
            // Unpausing is delayed one frame: if it happened at once and a pause press was also
            // recorded this frame, LateUpdate would see the game unpaused and pause it again.
            StartCoroutine(DelayedUnpauseCoro());
        };
        
        gameplayMenu.OnArenaRestart += () =>
        { 
            StartCoroutine(DelayedUnpauseCoro());

            // During a death restart the death flow restarts the level itself, so the menu only
            // unpauses.
            if (!deathRestartInProgress)
            {
                levelsPlayer.RestartCurrentLevel();
            }
        };
        
        gameplayMenu.OnArenaRestartToCheckpoint += () =>
        {
            StartCoroutine(DelayedUnpauseCoro());
            if (!deathRestartInProgress)
            {
                levelsPlayer.RestartCurrentLevelToCkeckpoint();
            }
        };
        
        gameplayMenu.OnExitToMenu += () =>
        {
            UnpauseGameplay();
            OnExitToMenu?.Invoke();
        };
        
        gameplayMenu.OnExitToDesktop += () =>
        {
            UnpauseGameplay();
            OnExitToDesktop?.Invoke();
        };

        gameplayMenu.OnSettingsClosed += ApplyGameplaySettings;
        
        gameplayUI.DeathMenu.OnExitToMenuPicked += () =>
        {
            UnpauseGameplay();
            OnExitToMenu?.Invoke();
        };
        
        gameplayUI.DeathMenu.OnExitToDesktopPicked += () =>
        {
            UnpauseGameplay();
            OnExitToDesktop?.Invoke();
        };
        
        // make mouse invisible if needed
        UpdateCursorState();

        Singleton<InputManager>.GetInstance().OnSchemeChanged += InputManager_OnSchemeChanged;
        Singleton<InputManager>.GetInstance().OnDeviceLost += GameplayManager_OnDeviceLost;

        Singleton<InputManager>.GetInstance().ActionsHandler.InGame_RetryChallenge.Performed += InGame_RetryChallenge_Performed;

        levelsPlayer.OnLevelRestart += LevelsPlayer_OnLevelRestart;
        
        var playerShootAttack = player.GetComponent<Player>().Shoot;
        playerShootAttack.OnPerform += OnPlayerShootPerform;
        
        var playerKickAttack = player.GetComponent<Player>().Kick;
        playerKickAttack.OnPerform += OnPlayerKickPerform;
        
        
        var playerEntity = player.GetComponent<Player>().Entity;
        playerEntity.OnDied += OnPlayerDied;

        // The callback only records the press; LateUpdate decides whether to pause or unpause.
        InputsDispatcher.SubscribeToInputPerformed(
            InputsDispatcher,
            Singleton<InputManager>.GetInstance().ActionsHandler.Pause,
            _ => pausePressedThisFrame = true);
    }

    private void InGame_RetryChallenge_Performed(InputActionsSystem.ButtonInputContext obj)
    {
        TryRetryChallenge();
    }

    private void OnDestroy()
    {
        Singleton<InputManager>.GetInstance().OnSchemeChanged -= InputManager_OnSchemeChanged;
        Singleton<InputManager>.GetInstance().OnDeviceLost -= GameplayManager_OnDeviceLost;
        Singleton<InputManager>.GetInstance().ActionsHandler.InGame_RetryChallenge.Performed -= InGame_RetryChallenge_Performed;

        // player is only set through SetPlayer, so it may still be null here.
        if (player != null)
        {
            player.Entity.OnDied -= OnPlayerDeathStart;
            player.DeathAction.OnDeathFinished -= OnPlayerDeathFinished;
            
            var playerShootAttack = player.GetComponent<Player>().Shoot;
            playerShootAttack.OnPerform -= OnPlayerShootPerform;
            
            var playerKickAttack = player.GetComponent<Player>().Kick;
            playerKickAttack.OnPerform -= OnPlayerKickPerform;
            
            var playerEntity = player.GetComponent<Player>().Entity;
            playerEntity.OnDied -= OnPlayerDied;
        }

        levelsPlayer.OnLevelStarted -= OnLevelStarted;
        levelsPlayer.OnLevelFinishedEvent -= OnLevelFinished;
        
        levelsPlayer.OnLevelRestart -= LevelsPlayer_OnLevelRestart;
        
        
        // Clears the vibration controller and unpauses it, so a pause set by PauseGameplay does
        // not outlast this manager.
        if (Singleton<GamepadVibrationsController>.GetInstance() != null)
        {
            Singleton<GamepadVibrationsController>.GetInstance().Clear();
            Singleton<GamepadVibrationsController>.GetInstance().Unpause();
        }
        
        InputsDispatcher.Dispose();
    }

    private int GetCurrentLevelIndex()
    {
        // Array.IndexOf gives -1 when the current level is not among its chapter's levels.
        return Array.IndexOf(levelsPlayer.CurrentLevel.Chapter.GetLevels(), levelsPlayer.CurrentLevel);
    }

    private void OnPlayerShootPerform()
    {
        
    }
    
    private void OnPlayerKickPerform()
    {
        
    }
    
    private void OnPlayerDied()
    {
        
    }

    private void OnLevelStarted(Level level)
    {
        
    }

    private void OnLevelFinished(Level level)
    {   
        // Clearing the failed-challenge level means a retry press after the level ends does
        // nothing.
        retryChallengeLevel = null;
        gameplayUI.ChallengeFailedUI.Hide();
        gameplayUI.ChallengeUnlockUI.Hide();
    }

    /// <summary>
    /// Called from StartLevels and whenever the settings menu closes, so a god mode change applies
    /// mid-level.
    /// </summary>
    public void ApplyGameplaySettings()
    {
        player.Entity.Immortal = GlobalSettings.GodMode;
    }
    
    private void InputManager_OnSchemeChanged(InputManager.SchemeChangeData data)
    {
        UpdateCursorState();
    }
    
    private void GameplayManager_OnDeviceLost()
    {
        // Losing a device pauses and opens the menu, unless already paused or the death flow is
        // running.
        if (!deathRestartInProgress && !paused)
        {
            PauseGameplay();
            gameplayMenu.Show();
        }
    }

    private void LevelsPlayer_OnLevelRestart()
    {
        OnLevelRestart?.Invoke();
        
    }

    public void SetPlayer(Player player)
    {
        // Death handlers move from the old player to the new one, so a replaced player's death no
        // longer starts this manager's death flow; the new player then gets full health and an
        // empty Flow.
        if (this.player != null)
        {
            this.player.Entity.OnDied -= OnPlayerDeathStart;
            this.player.DeathAction.OnDeathFinished -= OnPlayerDeathFinished;
        }

        this.player = player;

        this.player.Entity.OnDied += OnPlayerDeathStart;
        this.player.DeathAction.OnDeathFinished += OnPlayerDeathFinished;
        
        RestartPlayerState();
    }

    public void SetGameplayMenu(GameplayMenu gameplayMenu)
    {
        this.gameplayMenu = gameplayMenu;
    }
    
    public void SetGameplayUI(GameplayUI gameplayUI)
    {
        this.gameplayUI = gameplayUI;
    }

    public void SetRhythmContext(RythmContext rhythmContext)
    {
        this.rhythmContext = rhythmContext;
    }

    public void SetLevelsPlayer(LevelsPlayer levelsPlayer)
    {
        // Level start and finish handlers follow the assigned levels player; null unhooks the old
        // one and hooks nothing.
        if (this.levelsPlayer != null)
        {
            this.levelsPlayer.OnLevelStarted -= OnLevelStarted;
            this.levelsPlayer.OnLevelFinishedEvent -= OnLevelFinished;
        }

        this.levelsPlayer = levelsPlayer;

        if (this.levelsPlayer != null)
        {
            levelsPlayer.OnLevelStarted += OnLevelStarted;
            levelsPlayer.OnLevelFinishedEvent += OnLevelFinished;
        }
    }

    public void StartLevels(Chapter[] chapters, Level startLevel)
    {
        // Settings are applied before levels start, so god mode holds from the first level.
        ApplyGameplaySettings();
        
        levelsPlayer.StartLevels(chapters, startLevel);
    }

    public void MarkDeathRestartInProgress()
    {
        deathRestartInProgress = true;
    }

    public void UnmarkDeathRestartInProgress()
    {
        deathRestartInProgress = false;
    }

    public void SetKeychains(IReadOnlyList<Keychain> keychains)
    {
        Debug.Log($"Gameplay set keychains: {string.Join(", ", keychains)}");
        
        // Every current keychain is unapplied before the new ones are applied, so passing the same
        // list removes and reapplies each keychain once; the list is stored before
        // OnKeychainsChanged fires, so listeners reading CurrentKeychains see it.
        foreach (Keychain keychain in currentKeychains)
        {
            keychain.Unapply(this);
        }
        
        foreach (Keychain keychain in keychains)
        {
            keychain.Apply(this);
        }
        
        currentKeychains = keychains;
        
        OnKeychainsChanged?.Invoke();
    }

    public bool CanChangeKeychainsWithoutRestart()
    {
        // A null current level also fails this pattern and returns true.
        if (!(levelsPlayer.CurrentLevel is DefaultLevel defaultLevel))
            return true;

        if (!defaultLevel.CanRestartLevel())
            return true;
        
        // Example: a restartable DefaultLevel whose flow has started and which still has an
        // uncompleted CombatSegment or BossFight returns false; the same level before its flow
        // starts, or with only other segment types left, returns true.
        bool combatOrBossFightSegmentsPresent = defaultLevel.GetUncompletedSegments().Any(x => x.SegmentType is LevelFlowSegmentType.CombatSegment or LevelFlowSegmentType.BossFight);
        bool requiresRestart = defaultLevel.StartedLevelFlow() && combatOrBossFightSegmentsPresent;

        if (requiresRestart)
            return false;
        return true;
    }
    
    private void OnPlayerDeathStart()
    {
        Debug.Log("Player died");
        
        // Enemies are paused and the player's actions are held until RegularLevelRestart, the
        // death menu's restart callback, reverses both.
        deathRestartInProgress = true;
        combatManager.EnemiesDirector.Paused = true;   
        combatManager.Player.GetComponent<Player>().ActionsController.RegisterInactivitySource(playerDeathInactivitySource);
        
        rhythmContext.MusicController.PitchOut();

        // The tip is the level context's prioritized tip, else the tips provider's tip for the
        // level, else null when the provider returns none.
        gameplayUI.DeathMenu.Show(() => RegularLevelRestart(), InputsDispatcher,
            levelsPlayer.CurrentLevelContext.PrioritizedTip ?? GameManager.Instance.TipsProvider.Fetch(levelsPlayer.CurrentLevel)?.LocalizedString);
    }

    private void OnPlayerDeathFinished()
    {
    }

    private void RegularLevelRestart()
    {
        // Reverses the death-start steps: enemies resume, the death inactivity source is released,
        // the death action stops, indicators return and health and Flow are reset.
        combatManager.EnemiesDirector.Paused = false;
        combatManager.Player.GetComponent<Player>().ActionsController.UnregisterInactivitySource(playerDeathInactivitySource);
        
        player.DeathAction.Stop();
        player.FX.ShowIndicators();
        
        RestartPlayerState();

        // Restarts from the checkpoint when the levels player allows it, otherwise restarts the
        // whole level.
        if (levelsPlayer.CanRestartCurrentLevelToCheckpoint())
        {
            levelsPlayer.RestartCurrentLevelToCkeckpoint();
        }
        else
        {
            levelsPlayer.RestartCurrentLevel();
        }
        
        rhythmContext.MusicController.ResetPitch();
        
        var defaultLevel = levelsPlayer.CurrentLevel as DefaultLevel;
        if (defaultLevel != null)
        {
            // Levels whose timeline contains any BossFight segment also call PlaySong after the
            // restart.
            if (defaultLevel.Timeline.Segments.Any(x => x.SegmentType is LevelFlowSegmentType.BossFight))
                defaultLevel.PlaySong(0, true, false);
        }
        
        gameplayUI.DeathMenu.Close();
        // Cleared only after the restart and closing the death menu, so pause input stays blocked
        // throughout.
        deathRestartInProgress = false;

        OnLevelRestart?.Invoke();
    }

    public void BossLevelRestart()
    {
        // Unlike RegularLevelRestart, this starts a screen transition and always restarts the
        // whole level, without checking for a checkpoint.
        ScreenTransitionsManager.GetInstance().TransitionIn();
        
        combatManager.EnemiesDirector.Paused = false;
        combatManager.Player.GetComponent<Player>().ActionsController.UnregisterInactivitySource(playerDeathInactivitySource);
        
        player.DeathAction.Stop();

        RestartPlayerState();
        levelsPlayer.RestartCurrentLevel();

        OnLevelRestart?.Invoke();
    }
    
    private void RestartPlayerState()
    {
        // Max health comes from the game config for the current difficulty level, then health is
        // restored and Flow emptied.
        player.Entity.SetMaxHealth(GameManager.Instance.GameConfig.PlayerMaxHealth.GetValue(GlobalSettings.DifficultyLevel));
        player.Entity.Restore();
        player.GetComponent<Flow>().EmptyOut();
    }

    private void LateUpdate()
    {
        // While paused with the menu shown, pause presses are left to the menu; while paused
        // without it, a press unpauses a frame later; while unpaused, a press pauses and opens the
        // menu.
        if (!deathRestartInProgress && pausePressedThisFrame)
        {
            if (paused)
            {
                if (!gameplayMenu.Shown)
                    StartCoroutine(DelayedUnpauseCoro());
            }
            else if (pausePressedThisFrame)
            {
                PauseGameplay();
                gameplayMenu.Show();
            }
        }

        // Any blocking screen, whether pause, dialogue, a tutorial or demo-finished popup, or the
        // death menu, switches input to menu actions; otherwise game actions are active and the
        // race layer follows RaceInputsLayerRequired.
        if (paused || 
            gameplayUI.DialogueUI.Shown || 
            gameplayUI.TutorialPopupManager.PopupActive || 
            gameplayUI.DemoFinishedPopupManager.PopupActive || 
            gameplayUI.DeathMenu.Shown)
        {
            Singleton<InputManager>.GetInstance().ActionsHandler.ActivateSteamMenuActions();
        }
        else
        {
            Singleton<InputManager>.GetInstance().ActionsHandler.ActivateGameActions();

            if (Singleton<InputManager>.GetInstance().ActionsHandler.RaceInputsLayerRequired)
            {
                Singleton<InputManager>.GetInstance().ActionsHandler.ActivateRaceLayer();
            }
            else
            {
                Singleton<InputManager>.GetInstance().ActionsHandler.DeactivateRaceLayer();
            }
        }
        
        pausePressedThisFrame = false;
    }

    private IEnumerator DelayedUnpauseCoro()
    {
        // yield return null resumes on the next frame even while Time.timeScale is 0, so this
        // works from the paused state.
        yield return null;
        UnpauseGameplay();
    }
    
    public void PauseGameplay()
    {
        // Repeated calls are ignored, so the inactivity source is registered once and
        // OnPauseChange fires once per change.
        if (paused)
        {
            return;
        }
        
        paused = true;
        
        // Time scale 0 stops scaled time; the time context, music and gamepad vibrations are
        // paused separately.
        Time.timeScale = 0;
        timeContext.Pause();
        
        player.ActionsController.RegisterInactivitySource(pauseInactivitySource);
        
        rhythmContext.MusicController.Pause();
        
        UpdateCursorState();
        
        Singleton<GamepadVibrationsController>.GetInstance().Pause();
        
        OnPauseChange?.Invoke(paused);
    }
    
    public void UnpauseGameplay()
    {
        // Ignored when not paused; otherwise each pause step is reversed and time scale returns to
        // 1.
        if (!paused)
        {
            return;
        }

        paused = false;

        Time.timeScale = 1;
        timeContext.Unpause();

        player.ActionsController.UnregisterInactivitySource(pauseInactivitySource);

        rhythmContext.MusicController.Unpause();
        
        UpdateCursorState();
        
        Singleton<GamepadVibrationsController>.GetInstance().Unpause();
        
        OnPauseChange?.Invoke(paused);
    }
    
    public void RequestExitToMenu()
    {
        OnExitToMenu?.Invoke();
    }
    
    public void RequestExitByGameCompleted()
    {
        OnGameCompleted?.Invoke();
    }
    
    private void UpdateCursorState()
    {
        // The cursor is shown and free only when no gamepad is active; with a gamepad it is hidden
        // and locked.
        bool showCursor = Singleton<InputManager>.GetInstance().ActiveGamepad == GamepadType.None;
        
        Cursor.visible = showCursor;
        Cursor.lockState = showCursor ? CursorLockMode.None : CursorLockMode.Locked;
    }

    public void SendSignal(string signal)
    {
        OnSignalSent?.Invoke(signal);
    }

    public void NotifyLevelConsideredCompleted(Level level)
    {
        // Success shows the unlocked keychain, failure shows the failed UI and remembers the level
        // for a retry, and any other status shows neither; the challenge-available UI is hidden
        // and OnLevelCompleted raised in every case.
        var result  = GameManager.Instance.ChallengeHandler.CheckChallenge(level, gameplayLogic.GameplayEventsTracker.LevelStats);

        if (result.Status == ChallengeHandler.CheckStatus.ChallengeSuccess)
        {
            gameplayUI.KeychainUnlockUI.ShowKeychainUnlocked(result.ChallengeKeychain);
        }
        else if (result.Status == ChallengeHandler.CheckStatus.ChallengeFailure)
        {
            gameplayUI.ChallengeFailedUI.Show();
            retryChallengeLevel = level;
        }

        gameplayUI.ChallengeUnlockUI.Hide();
        
        OnLevelCompleted?.Invoke(level);
    }

    public bool IsChallengeAvailable(Level level, out Keychain challengeKeychain)
    {
        challengeKeychain = GameManager.Instance.ChallengeHandler.GetChallengeKeychain(level);
        // True only for an existing keychain that is still locked and can be unlocked; the out
        // value is set even when the result is false.
        return challengeKeychain != null && !challengeKeychain.Unlocked && challengeKeychain.CanBeUnlocked;
    }
    
    public void NotifyTimeToShowChallenge(Level level)
    {
        if (IsChallengeAvailable(level, out var challengeKeychain))
        {
            gameplayUI.ChallengeUnlockUI.ShowChallengeAvailable(challengeKeychain);
        }
    }
    
    private void TryRetryChallenge()
    {
        // The stored level is cleared before restarting, so one failure allows one retry.
        if (retryChallengeLevel == levelsPlayer.CurrentLevel)
        {
            retryChallengeLevel = null;
            
            gameplayUI.ChallengeFailedUI.Hide();
            
            levelsPlayer.RestartCurrentLevel();
        }
    }
}
