using System;
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using UnityEngine;
using UnityEngine.Localization;

/// <summary>
/// Plays the levels of the chapters picked for a session one after another: loads a level with a
/// fresh LoadLevelContext, and when the level reports that it has finished, announces it and moves
/// on to the next level, through the chapter slide when the chapter changes or through a fade when
/// the level asked for one. The restart and skip requests of the menus go to the current level's
/// context.
/// </summary>
public class LevelsPlayer : MonoBehaviour
{
    [Header("Fade exit transition")]
    [SerializeField] private float fadeTransitionHalfTime = 1f;
    [SerializeField] private Ease fadeTransitionInEase = Ease.OutSine;
    [SerializeField] private Ease fadeTransitionOutEase = Ease.InSine;

    private Level[] sessionLevels = Array.Empty<Level>();
    private readonly HashSet<Level> loadedLevels = new HashSet<Level>();
    private readonly Dictionary<Level, FadeTransition> fadeTransitions = new Dictionary<Level, FadeTransition>();

    private CombatManager combatManager;
    private EnemySpawner enemySpawner;
    private GameplayManager gameplayManager;

    /// <summary>
    /// Raised whenever a new session starts or the running one is cancelled, so callbacks of the
    /// levels and transitions of an earlier session are ignored.
    /// </summary>
    private int session;
    private bool currentLevelFinished;

    /// <summary>
    /// Raised after a level has been loaded.
    /// </summary>
    public Action<Level> OnLevelStarted { get; set; }

    /// <summary>
    /// Raised when a level is finished, not when it is skipped.
    /// </summary>
    public Action<Level> OnLevelFinishedEvent { get; set; }

    public event Action OnLevelRestart;

    public Level CurrentLevel { get; private set; }
    public LoadLevelContext CurrentLevelContext { get; private set; }

    private GameplayManager GameplayManager => gameplayManager != null ? gameplayManager : Singleton<GameplayManager>.GetInstance();

    /// <summary>
    /// Points the player at the running gameplay; all null while no gameplay is spawned.
    /// </summary>
    public void SetDependencies(CombatManager combatManager, EnemySpawner enemySpawner, GameplayManager gameplayManager)
    {
        this.combatManager = combatManager;
        this.enemySpawner = enemySpawner;
        this.gameplayManager = gameplayManager;
    }

    /// <summary>
    /// Makes the level leave through a fade showing message for messageDuration seconds instead of
    /// its own exit transition.
    /// </summary>
    public void SetFadeTransition(Level level, LocalizedString message, float messageDuration)
    {
        fadeTransitions[level] = new FadeTransition(message, messageDuration);
    }

    /// <summary>
    /// Starts a session over the levels of the given chapters, in order, from startLevel. The
    /// screen, covered while the gameplay was being spawned, is revealed.
    /// </summary>
    public void StartLevels(Chapter[] chapters, Level startLevel)
    {
        Cancel();

        sessionLevels = chapters.SelectMany(x => x.GetLevels()).ToArray();
        LoadLevel(startLevel != null ? startLevel : sessionLevels.FirstOrDefault(), true);

        ScreenTransitionsManager.GetInstance().TransitionIn();
    }

    /// <summary>
    /// Loads the level after the current one. Does nothing after the last level of the session.
    /// </summary>
    public void LoadNextLevel(bool instantTransition)
    {
        Level nextLevel = GetNextLevel(CurrentLevel);
        if (nextLevel == null)
        {
            Debug.LogWarning("No level to load after the current one");
            return;
        }

        LoadLevel(nextLevel, instantTransition);
    }

    /// <summary>
    /// Loads level and makes it the current one. A current level that is still loaded is handed
    /// to the new level as the previous one, which unloads it once its own transition is done.
    /// </summary>
    public void LoadLevel(Level level, bool instantTransition = true)
    {
        if (level == null)
        {
            return;
        }

        // A level loaded twice starts over from a clean state.
        if (loadedLevels.Contains(level))
        {
            UnloadLevel(level);
        }

        Level previousLevel = CurrentLevel != null && loadedLevels.Contains(CurrentLevel) ? CurrentLevel : null;
        Vector3 previousLevelExitDirection = CurrentLevelContext != null ? CurrentLevelContext.LoadedLevelExitDirection : Vector3.right;

        int loadSession = session;
        LoadLevelContext context = null;
        context = new LoadLevelContext(this, previousLevel, previousLevelExitDirection,
            result => OnLevelContextFinished(context, result, loadSession), CreateBeatEventReference());

        CurrentLevel = level;
        CurrentLevelContext = context;
        currentLevelFinished = false;
        loadedLevels.Add(level);

        level.Load(context, instantTransition);

        OnLevelStarted?.Invoke(level);
    }

    /// <summary>
    /// Unloads a loaded level; a level that is not loaded is left alone.
    /// </summary>
    public void UnloadLevel(Level level)
    {
        if (level == null || !loadedLevels.Remove(level))
        {
            return;
        }

        level.Unload();
    }

    public bool CanRestartCurrentLevel()
    {
        return IsCurrentLevelLoaded()
               && CurrentLevelContext.LevelRestartBehaviour != null
               && CurrentLevelContext.LevelRestartBehaviour.CanRestart();
    }

    public bool CanRestartCurrentLevelToCheckpoint()
    {
        return IsCurrentLevelLoaded()
               && CurrentLevelContext.LevelRestartToCheckpointBehaviour != null
               && CurrentLevelContext.LevelRestartToCheckpointBehaviour.CanRestart();
    }

    public bool CanSkipCurrentLevel()
    {
        return IsCurrentLevelLoaded()
               && CurrentLevelContext.LevelSkipBehaviour != null
               && CurrentLevelContext.LevelSkipBehaviour.CanSkip();
    }

    /// <summary>
    /// Restarts the current level from its start; ignored when the level does not allow it now.
    /// </summary>
    public void RestartCurrentLevel()
    {
        if (!CanRestartCurrentLevel())
        {
            return;
        }

        CurrentLevelContext.LevelRestartBehaviour.Restart();
        OnLevelRestart?.Invoke();
    }

    /// <summary>
    /// Restarts the current level from its last reached checkpoint; ignored when there is none.
    /// </summary>
    public void RestartCurrentLevelToCkeckpoint()
    {
        if (!CanRestartCurrentLevelToCheckpoint())
        {
            return;
        }

        CurrentLevelContext.LevelRestartToCheckpointBehaviour.Restart();
        OnLevelRestart?.Invoke();
    }

    /// <summary>
    /// Ends the session: every loaded level is unloaded and pending transitions are dropped.
    /// </summary>
    public void Cancel()
    {
        session++;

        foreach (Level level in loadedLevels.ToArray())
        {
            loadedLevels.Remove(level);
            try
            {
                level.Unload();
            }
            catch (Exception e)
            {
                Debug.LogException(e, level);
            }
        }

        sessionLevels = Array.Empty<Level>();
        CurrentLevel = null;
        CurrentLevelContext = null;
        currentLevelFinished = false;
    }

    private bool IsCurrentLevelLoaded()
    {
        return CurrentLevel != null && CurrentLevelContext != null && loadedLevels.Contains(CurrentLevel);
    }

    /// <summary>
    /// Runs once per load of the current level; reports from older contexts or sessions, and
    /// repeated reports, are ignored.
    /// </summary>
    private void OnLevelContextFinished(LoadLevelContext context, LoadLevelContext.FinishResult result, int loadSession)
    {
        if (loadSession != session || context != CurrentLevelContext || currentLevelFinished)
        {
            return;
        }

        currentLevelFinished = true;
        Level finishedLevel = CurrentLevel;

        if (!result.Skip)
        {
            OnLevelFinishedEvent?.Invoke(finishedLevel);

            // A handler may have ended the session.
            if (loadSession != session)
            {
                return;
            }
        }

        Level nextLevel = GetNextLevel(finishedLevel);
        if (nextLevel == null)
        {
            FinishSession(finishedLevel);
        }
        else if (nextLevel.Chapter != finishedLevel.Chapter)
        {
            GameplayManager.GameplayUI.ChapterSlideUI.ShowChaptersTransition(finishedLevel.Chapter, nextLevel.Chapter,
                () => ReplaceLevel(finishedLevel, nextLevel, loadSession));
        }
        else if (fadeTransitions.TryGetValue(finishedLevel, out FadeTransition fadeTransition))
        {
            GameplayManager.GameplayUI.FadeCutUI.ShowTransition(fadeTransitionHalfTime, fadeTransition.MessageDuration,
                fadeTransitionInEase, fadeTransitionOutEase, fadeTransition.Message,
                () => ReplaceLevel(finishedLevel, nextLevel, loadSession));
        }
        else
        {
            LoadLevel(nextLevel, false);
        }
    }

    /// <summary>
    /// Swaps levels while the screen is covered: the finished level goes first, so the next one
    /// appears in place without a transition of its own.
    /// </summary>
    private void ReplaceLevel(Level finishedLevel, Level nextLevel, int loadSession)
    {
        if (loadSession != session)
        {
            return;
        }

        UnloadLevel(finishedLevel);
        LoadLevel(nextLevel, true);
    }

    /// <summary>
    /// After the last level of all chapters the game is completed; a session that ends earlier
    /// (the test chapter, for one) goes back to the menu.
    /// </summary>
    private void FinishSession(Level finishedLevel)
    {
        Level lastLevelOfGame = GameManager.Instance.Chapters.SelectMany(x => x.GetLevels()).LastOrDefault();
        if (finishedLevel == lastLevelOfGame)
        {
            GameplayManager.RequestExitByGameCompleted();
        }
        else
        {
            GameplayManager.RequestExitToMenu();
        }
    }

    private Level GetNextLevel(Level level)
    {
        int index = Array.IndexOf(sessionLevels, level);
        return index >= 0 && index + 1 < sessionLevels.Length ? sessionLevels[index + 1] : null;
    }

    /// <summary>
    /// The beat event that levels time their spawn and exit sequences with.
    /// </summary>
    private ActionReference CreateBeatEventReference()
    {
        BeatSystem beatSystem = GameManager.Instance.RhythmContext.BeatSystem;
        return new ActionReference(a => beatSystem.OnBeat += a, a => beatSystem.OnBeat -= a);
    }

    private class FadeTransition
    {
        public LocalizedString Message { get; }
        public float MessageDuration { get; }

        public FadeTransition(LocalizedString message, float messageDuration)
        {
            Message = message;
            MessageDuration = messageDuration;
        }
    }
}
