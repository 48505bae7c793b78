/*
 * Gathers the steps that scenario code uses to stage spawning, combat, dialogue, tutorial popups
 * and despawning of the player. Its collaborators come from serialized fields, from
 * SetDependencies or from the single setters, and each one must be set before the methods that use
 * it run. The spawn and despawn builders return arrays of actions, one entry per step;
 * StartDespawnSequence plays such an array through a BeatsTimelineAction on beatEvent. Player
 * input is blocked by registering InactivitySource objects on the player's ActionsController, and
 * three separate sources let the main, custom-event and post-popup blocks be lifted independently.
 */
using System;
using System.Collections;
using Cinemachine;
using DG.Tweening;
using GameplayBackgrounds;
using MibeNo.Dialogues;
using UnityEngine;
using UnityEngine.Localization;
using UnityEngine.Video;
using Utility.Events;
using MibeNo.MovementSystems;

public class CommonScenarioUtility : MonoBehaviour
{
    /// <summary>
    /// Registered for only 0.1 seconds of real time after a tutorial popup closes; being its own
    /// source, releasing it leaves the other two blocks untouched.
    /// </summary>
    private readonly CharacterActionsController.InactivitySource popupClosePlayerInactivitySource = new("CommonScenarioUtility popupClosePlayerInactivitySource");
    /// <summary>
    /// Main block registered by DisablePlayer and StartDespawnSequence; EnablePlayer and
    /// CombatStart remove it.
    /// </summary>
    private readonly CharacterActionsController.InactivitySource playerInactivitySource = new("CommonScenarioUtility main inactivity source");
    /// <summary>
    /// EnablePlayer clears this source together with the main one, while
    /// EnablePlayerFromCustomEvent clears only this one.
    /// </summary>
    private readonly CharacterActionsController.InactivitySource customEventPlayerInactivitySource = new("CommonScenarioUtility custom event inactivity source");

    [SerializeField] private CombatManager combatManager;
    [SerializeField] private DialogueManager dialogueManager;
    [SerializeField] private StringEvent objectiveChangedEvent;
    [SerializeField] private PopupCreator popupCreator;
    [SerializeField] private TutorialPopupsCreator tutorialPopupCreator;

    private GameplayUI gameplayUI;
    private GameplayManager gameplayManager;
    /// <summary>
    /// Set only through SetDependencies; ScheduleOnTransition and StartDespawnSequence subscribe to
    /// it, so it must be assigned before they run.
    /// </summary>
    private ActionReference beatEvent;

    /// <summary>
    /// popupCreator, tutorialPopupCreator and objectiveChangedEvent are not touched here and keep
    /// their inspector values.
    /// </summary>
    public void SetDependencies(
        CombatManager combatManager, DialogueManager dialogueManager, GameplayUI gameplayUI, GameplayManager gameplayManager,
        ActionReference beatEvent
    )
    {
        this.combatManager = combatManager;
        this.dialogueManager = dialogueManager;
        this.gameplayUI = gameplayUI;
        this.gameplayManager = gameplayManager;
        this.beatEvent = beatEvent;
    }

    public void SetDialogueManager(DialogueManager dialogueManager)
    {
        this.dialogueManager = dialogueManager;
    }

    public void SetGameplayUI(GameplayUI gameplayUI)
    {
        this.gameplayUI = gameplayUI;
    }

    public void SetCombatManager(CombatManager combatManager)
    {
        this.combatManager = combatManager;
    }

    public void SetGameplayManager(GameplayManager gameplayManager)
    {
        this.gameplayManager = gameplayManager;
    }

    /// <summary>
    /// The player and components are resolved when the array is built, not when each step runs.
    /// Step one runs the level transition and hands the cameras to the arena. Step two switches to
    /// combat-interactive input, calls onSpawn and plays a spawn effect lasting one beat. Step
    /// three is empty.
    /// </summary>
    public Action[] CreateSpawnSequence(Arena arena, Action performLevelTransition, Action onSpawn = null)
    {
        var player = combatManager.Player.GetComponent<Player>();
        var backgroundController = Camera.main.GetComponentInChildren<BackgroundController>();
        return new Action[]
        {
            () =>
            {
                performLevelTransition?.Invoke();
                // Dropping every gameplay virtual camera to priority 0 lets the arena camera
                // activated next take over, since Cinemachine shows the highest-priority live
                // camera.
                foreach (var gameplayManagerVCam in gameplayManager.VCams) gameplayManagerVCam.Priority = 0;

                arena.ActivateCamera();
                arena.EnableCameraFollow();
            },
            () =>
            {
                player.ActionsController.SetInputMode(CharacterActionsController.PlayerCharacterInputMode.CombatInteractive);
                onSpawn?.Invoke();
                player.FX.Spawn(GameManager.Instance.RhythmContext.BeatSystem.SecondsPerBeat);
            },
            () => { }
        };
    }

    /// <summary>
    /// Reads the GameplayManager singleton into a local that hides the field. It touches no arena
    /// camera and keeps the input mode as it is.
    /// </summary>
    public Action[] CreateCasualLevelSpawnSequence(Level previousLevel, CasualLevelInstance levelInstance, Action performLevelTransition, Action onSpawn = null)
    {
        var gameplayManager = GameplayManager.GetInstance();
        var player = GameplayManager.GetInstance().Player;
        return new Action[]
        {
            () =>
            {
                performLevelTransition?.Invoke();
                foreach (var gameplayManagerVCam in gameplayManager.VCams) gameplayManagerVCam.Priority = 0;
            },
            () =>
            {
                onSpawn?.Invoke();
                player.FX.Spawn(GameManager.Instance.RhythmContext.BeatSystem.SecondsPerBeat);
                player.FX.HideIndicators();
                // The previous level is unloaded only after the player has spawned into the new
                // one; a null previousLevel skips unloading.
                if (previousLevel != null)
                    gameplayManager.LevelsPlayer.UnloadLevel(previousLevel);
            },
            () => { }
        };
    }

    /// <summary>
    /// A single step. The arena may be null, as StartDespawnSequence passes, and then only
    /// onFinished runs.
    /// </summary>
    public Action[] CreateDespawnSequence(Arena arena, Action onFinished)
    {
        return new Action[]
        {
            () =>
            {
                arena?.DisableCameraFollow();
                onFinished?.Invoke();
            }
        };
    }

    public void EnablePlayer(Player player)
    {
        player.ActionsController.UnregisterInactivitySource(playerInactivitySource);
        player.ActionsController.UnregisterInactivitySource(customEventPlayerInactivitySource);
    }

    public void DisablePlayer(Player player)
    {
        player.ActionsController.RegisterInactivitySource(playerInactivitySource);
    }

    public void EnablePlayerFromCustomEvent(Player player)
    {
        player.ActionsController.UnregisterInactivitySource(customEventPlayerInactivitySource);
    }

    public void DisablePlayerFromCustomEvent(Player player)
    {
        player.ActionsController.RegisterInactivitySource(customEventPlayerInactivitySource);
    }

    public void PopupClosedTemporaryPlayerDisable()
    {
        // The block is timed with WaitForSecondsRealtime, so it still expires while Time.timeScale
        // is 0.
        StartCoroutine(PopupClosedTemporaryPlayerDisableCoro());
    }

    private IEnumerator PopupClosedTemporaryPlayerDisableCoro()
    {
        var playerActions = combatManager.Player.GetComponent<Player>().ActionsController;
        playerActions.RegisterInactivitySource(popupClosePlayerInactivitySource);
        yield return new WaitForSecondsRealtime(.1f);
        playerActions.UnregisterInactivitySource(popupClosePlayerInactivitySource);
    }

    /// <summary>
    /// CombatStart runs before the fight begins. onCanceled goes to FightManager unchanged, so
    /// CombatFinish runs only on the finished path.
    /// </summary>
    public void FightStart(EnemiesGroupsSpawner.Config enemiesConfig, Player player, Action onFinished, Action onCanceled, bool startWithMaxFlow, bool continueFlow)
    {
        CombatStart(player, startWithMaxFlow, continueFlow);

        combatManager.FightManager.Begin(
            combatManager.CurrentEnemyGroupsSpawner, enemiesConfig, () =>
            {
                CombatFinish(player);
                onFinished?.Invoke();
            }, onCanceled
        );
    }

    /// <summary>
    /// Undoes CombatStart's UI, music and input changes, but registers no inactivity source again.
    /// </summary>
    public void CombatFinish(Player player)
    {
        gameplayUI.GameplayUIController.UnrequireStatusUI();
        GameManager.Instance.RhythmContext.MusicController.SetMusicMode(MusicMode.Idle);
        player.ActionsController.SetInputMode(CharacterActionsController.PlayerCharacterInputMode.CombatInteractive);
    }

    public void CombatStart(Player player, bool startWithMaxFlow, bool continueFlow)
    {
        player.ActionsController.SetInputMode(CharacterActionsController.PlayerCharacterInputMode.Combat);
        // Lets a player blocked by DisablePlayer act in combat; the custom-event block stays in
        // place.
        player.ActionsController.UnregisterInactivitySource(playerInactivitySource);
        gameplayUI.GameplayUIController.RequireStatusUI(true, true);
        gameplayUI.BindPlayerHealth(player);
        ConfigurePlayerOnCombatStart(combatManager, startWithMaxFlow, continueFlow);
        GameManager.Instance.RhythmContext.MusicController.SetMusicMode(MusicMode.IntensiveCombat);
    }

    public void ShowDialogue(Dialogue dialogue, Action onFinished)
    {
        // A null dialogue calls onFinished at once, so a caller's chain carries on.
        if (dialogue is null)
        {
            onFinished?.Invoke();
            return;
        }

        dialogueManager.ShowDialogue(dialogue, () => { onFinished?.Invoke(); });
    }

    /// <summary>
    /// Runs action once, on the next beatEvent tick. The handler unsubscribes itself before
    /// invoking, so it fires only once; calling this twice adds two handlers that both fire on that
    /// tick.
    /// </summary>
    public void ScheduleOnTransition(Action action)
    {
        void OnBeatTick()
        {
            beatEvent.Unsubscribe(OnBeatTick);
            action?.Invoke();
        }

        beatEvent.Subscribe(OnBeatTick);
    }

    public void ShowTutorialPopup(TutorialPopupContentData popupContent, Action onClosed, VideoPlayer videoPlayer)
    {
        // Disabled tutorials and null content both call onClosed at once, with no popup and no
        // change to input.
        if (!GlobalSettings.TutorialsEnabled)
        {
            onClosed?.Invoke();
            return;
        }

        if (popupContent == null)
        {
            onClosed?.Invoke();
            return;
        }

        // Input stays blocked while the popup is open. The close callback lifts the block, then
        // adds the short post-close block before onClosed.
        DisablePlayer(combatManager.Player.GetComponent<Player>());
        var tutorialPopup = tutorialPopupCreator.CreateVideoTutorialPopup(
            popupContent, gameplayUI.TutorialPopupManager.transform,
            gameplayManager.InputsDispatcher,
            () =>
            {
                gameplayUI.TutorialPopupManager.Hide();
                EnablePlayer(combatManager.Player.GetComponent<Player>());
                PopupClosedTemporaryPlayerDisable();
                onClosed?.Invoke();
            },
            videoPlayer
        );
        gameplayUI.TutorialPopupManager.ShowPopup(tutorialPopup, gameplayManager.InputsDispatcher);
    }

    public void ShowDemoFinishedPopup()
    {
        gameplayUI.ShowDemoFinishedPopup(gameplayManager.RequestExitToMenu);
    }

    /// <summary>
    /// Only enables powers and never disables them, so a power enabled for an earlier level stays
    /// on. Kick's flow-on-miss flag follows the same unlock check.
    /// </summary>
    public static void ConfigurePlayerCombatForLevel(Level newLevel, LevelsManager levelsManager, CombatManager combatManager)
    {
        var player = combatManager.Player.GetComponent<Player>();
        if (levelsManager.PowersLevelProgress.Kick.IsUnlockedOnLevel(newLevel))
            player.KickPower.Enable();
        if (levelsManager.PowersLevelProgress.Shoot.IsUnlockedOnLevel(newLevel))
            player.ShootPower.Enable();
        if (levelsManager.PowersLevelProgress.Throw.IsUnlockedOnLevel(newLevel))
            player.ThrowPower.Enable();
        player.KickPower.DontSpendFlowOnMiss = levelsManager.PowersLevelProgress.Kick.IsUnlockedOnLevel(newLevel);
    }

    public static void ConfigurePlayerOnCombatStart(CombatManager combatManager, bool startWithMaxFlow, bool continueFlow)
    {
        // Max health is set from the current difficulty first, so Restore fills health to the new
        // maximum.
        combatManager.Player.GetComponent<Player>().Entity.SetMaxHealth(GameManager.Instance.GameConfig.PlayerMaxHealth.GetValue(GlobalSettings.DifficultyLevel));
        combatManager.Player.GetComponent<Entity>().Restore();
        // startWithMaxFlow wins: with both flags true the flow is restored. continueFlow alone
        // clears only the streak, and with neither flag the flow gets ResetForCombatStart.
        if (startWithMaxFlow)
            combatManager.Player.GetComponent<Flow>().Restore();
        else if (continueFlow)
            combatManager.Player.GetComponent<Flow>().ClearStreak();
        else combatManager.Player.GetComponent<Flow>().ResetForCombatStart();
    }

    public static void PlacePlayerAtSpawnPoint(Player player, Transform spawnPoint)
    {
        var playerMovement = player.GetComponentInChildren<CharacterMovement>();
        // Movement is stopped before the teleport, and the player then faces spawnPoint.forward.
        playerMovement.ForceStop();
        playerMovement.PutAtPosition(spawnPoint.position);
        player.CharacterDirection.FaceDirection(spawnPoint.forward, false);
    }

    /// <summary>
    /// Any timeline already in the caller's variable is stopped and replaced through the ref, so
    /// the caller holds the new despawn timeline and can stop it later. With despawn false the
    /// effect is skipped, yet the sequence still runs and calls onDespawnFinished.
    /// </summary>
    public void StartDespawnSequence(ref TimelinePlayer timelinePlayer, Action onDespawnFinished, bool despawn = true)
    {
        DisablePlayer(combatManager.Player.GetComponent<Player>());
        GameplayManager.GetInstance().DialogueManager.CancelDialogue();
        GameplayManager.GetInstance().ObjectiveManager.CancelCurrentObjective();
        var player = combatManager.Player.GetComponent<Player>();
        if (despawn)
            player.FX.Despawn(GameManager.Instance.RhythmContext.BeatSystem.SecondsPerBeat);
        if (timelinePlayer is not null)
            timelinePlayer.Stop();
        timelinePlayer = new TimelinePlayer();
        var despawnSequenceActions = CreateDespawnSequence(null, onDespawnFinished);
        timelinePlayer.AppendTimelineAction(new BeatsTimelineAction(beatEvent, despawnSequenceActions));
        timelinePlayer.Play();
    }
}
