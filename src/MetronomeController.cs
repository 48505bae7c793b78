/*
 * Turns the backing metronome on only while gameplay is running, not paused, the global metronome
 * setting is on and combat is in progress. Gameplay start and finish come from GameManager events,
 * and pause changes come from a GameplayManager subscription made when gameplay starts. The state
 * is also rechecked every frame in Update, so a change in combat state takes effect without any
 * event.
 */
using UnityEngine;

public class MetronomeController : MonoBehaviour
{
    [SerializeField]
    private MusicBackingMetronome metronome;

    private GameManager gameManager;
    private bool gameplayInProgress = false;
    private bool gameplayPaused = false;

    private float targetVolumeScale = 1f;
    private float currentVolumeScale = 1f;

    void Start()
    {
        gameManager = GameManager.Instance;

        gameManager.OnGameplayStarted += GameManager_OnGameplayStarted;
        gameManager.OnGameplayFinished += GameManager_OnGameplayFinished;
    }

    private void OnDestroy()
    {
        gameManager.OnGameplayStarted -= GameManager_OnGameplayStarted;
        gameManager.OnGameplayFinished -= GameManager_OnGameplayFinished;
    }

    void Update()
    {
        // Activate and Deactivate return early when nothing changes, so calling them every frame
        // does no repeated work.
        UpdateMetronomeState();
    }

    private void GameManager_OnGameplayStarted()
    {
        gameplayInProgress = true;
        UpdateMetronomeState();

        GameplayManager gameplayManager = Singleton<GameplayManager>.GetInstance();
        gameplayManager.OnPauseChange += GameplayManager_OnPauseChange;
    }

    private void GameplayManager_OnPauseChange(bool paused)
    {
        gameplayPaused = paused;
        UpdateMetronomeState();
    }

    private void GameManager_OnGameplayFinished()
    {
        gameplayInProgress = false;
        UpdateMetronomeState();
    }

    private void UpdateMetronomeState()
    {
        GameplayManager gameplayManager = Singleton<GameplayManager>.GetInstance();
        // When there is no GameplayManager instance, combat is treated as not in progress.
        bool combatInProgress = gameplayManager != null ? gameplayManager.CombatManager.CombatInProgress : false;

        bool metronomeActive = gameplayInProgress && !gameplayPaused && GlobalSettings.UseMetronome && (combatInProgress);

        if (metronomeActive)
        {
            metronome.Activate();
        }
        else
        {
            metronome.Deactivate();
        }
    }
}
