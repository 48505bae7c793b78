/*
 * Wires together the services of a gameplay scene once a player and rhythm context are known.
 * Initialize passes the player to the gameplay and combat managers, gives the rhythm context to
 * the enemy dependencies, the clash manager and the time window manager, links the rhythm context
 * back to the time window manager, hands the combat and time window managers to the player's
 * external dependencies, bakes the nav mesh and initializes the events tracker. Close cancels the
 * levels player, and OnDestroy removes the time window manager from the rhythm context.
 */
using System;
using Cinemachine;
using DG.Tweening;
using UnityEngine;
using UnityEngine.AI;
using UnityEngine.Localization;
using MibeNo.MovementSystems;

public class GameplayLogic : MonoBehaviour
{
    [SerializeField]
    private GameplayManager gameplayManager;

    [SerializeField]
    private CombatManager combatManager;

    [SerializeField]
    private TimeWindowManager timeWindowManager;
    
    [SerializeField]
    private EnemyExternalDependencies enemyExternalDependencies;
    
    [SerializeField]
    private EnemySpawner enemySpawner;
    
    [SerializeField]
    private DialogueManager dialogueManager;

    [SerializeField]
    private Unity.AI.Navigation.NavMeshSurface navMeshSurface;

    [SerializeField]
    private LevelsManager levelsManager;

    [SerializeField]
    private LevelsPlayer levelsPlayer;
    
    [SerializeField]
    private ClashManager clashManager;

    [SerializeField]
    private GameplayMusicDirector musicDirector;

    [SerializeField]
    private GameplayEventsTracker gameplayEventsTracker;
    
    private RythmContext rythmContext;
    
    public CombatManager CombatManager => combatManager;

    public EnemySpawner EnemySpawner => enemySpawner;
    
    public GameplayManager GameplayManager => gameplayManager;
    
    public DialogueManager DialogueManager => dialogueManager;

    public GameplayMusicDirector MusicDirector => musicDirector;
    
    public GameplayEventsTracker GameplayEventsTracker => gameplayEventsTracker;

    public void Initialize(Player player, RythmContext rythmContext, LevelsManager levelsManager, LevelsPlayer levelsPlayer, Action<GameplayEventsTracker> subscribeToGameplayEvents)
    {
        this.rythmContext = rythmContext;
        
        gameplayManager.SetPlayer(player);
        combatManager.SetPlayer(player);
        
        enemyExternalDependencies.SetRythmContext(rythmContext);
        timeWindowManager.Set(player, rythmContext);
        
        this.levelsManager = levelsManager;
        this.levelsPlayer = levelsPlayer;
        clashManager.SetRhythmContext(rythmContext);
        rythmContext.SetTimeWindowManager(timeWindowManager);
        player.ExternalDependencies.SetCombatManager(combatManager);
        player.ExternalDependencies.SetTimeWindowManager(timeWindowManager);
        
        navMeshSurface.BuildNavMesh();
        gameplayEventsTracker.Init(player, combatManager, rythmContext, levelsPlayer);
        
        // Invoked last, so subscribers receive a tracker that Init has already set up; a null
        // callback is skipped.
        subscribeToGameplayEvents?.Invoke(gameplayEventsTracker);
    }

    public void Close()
    {
        levelsPlayer.Cancel();
    }

    private void OnDestroy()
    {
        // rythmContext stays null if Initialize never ran; otherwise the link is cleared so the
        // context no longer refers to this scene's time window manager once this object is
        // destroyed.
        if (rythmContext != null)
        {
            rythmContext.SetTimeWindowManager(null);
        }
    }
}
