/*
 * Runs one fight at a time. Begin stores the callbacks and spawner, listens for all spawned
 * enemies being killed, and activates the spawner on the next raise of the spawn event. Finish
 * runs when all spawned enemies are killed and calls onFinished. Cancel deactivates and restarts
 * the spawner and calls both cancel callbacks. Both paths clear the state so Begin can run again.
 */
using UnityEngine;
using Utility.Events;
using System;

public class FightManager : MonoBehaviour
{
    [SerializeField]
    private CombatManager combatManager;

    [SerializeField]
    private VoidEvent spawnEnemiesEvent;

    private EnemiesGroupsSpawner spawner;

    private bool started;
    private int fightId;
    private Action onFinished;
    private Action onCanceled;

    public CombatManager CombatManager => combatManager;
    public EnemiesGroupsSpawner EnemySpawner => spawner;
    public Action OnRestart { get; set; }
    public Action OnCancel { get; set; }
    public bool InProgress => started;

    public event Action<EnemiesGroupsSpawner.Config> OnCombatStarted;

    public void Begin(EnemiesGroupsSpawner spawner, EnemiesGroupsSpawner.Config enemiesConfig, Action onFinished, Action onCanceled)
    {
        if (started)
        {
            // A second Begin while a fight is running is ignored, including its callbacks.
            return;
        }

        started = true;
        this.onFinished = onFinished;
        this.onCanceled = onCanceled;
        this.spawner = spawner;

        spawner.OnAllSpawnedEnemiesKilled += Finish;
        // Each Begin gets a new id, so a delayed spawn from an earlier, cancelled fight sees a
        // different id and does nothing.
        int beginId = ++fightId;
        OnNextBeat(spawnEnemiesEvent, () => { if (started && beginId == fightId) spawner.Activate(enemiesConfig); });
        OnCombatStarted?.Invoke(enemiesConfig);
    }

    public void Cancel()
    {
        started = false;
        if (spawner != null)
        {
            spawner.Deactivate();
            spawner.Restart();
            spawner.OnAllSpawnedEnemiesKilled -= Finish;
            spawner = null;
        }
        // onFinished is dropped before the cancel callbacks run, so a cancelled fight never
        // reports completion.
        onFinished = null;
        onCanceled?.Invoke();
        OnCancel?.Invoke();
        onCanceled = null;
    }

    private void Finish()
    {
        started = false;
        // Finish relies on the spawner set by Begin; both Cancel and Finish null it out
        // afterwards.
        spawner.OnAllSpawnedEnemiesKilled -= Finish;
        spawner.Deactivate();
        spawner = null;

        onFinished?.Invoke();
        onFinished = null;
        onCanceled = null;
    }

    private void OnNextBeat(VoidEvent beatEvent, Action action)
    {
        beatEvent.OnEventRaised += OnBeat;

        // The local handler unsubscribes itself after its first call, so the action runs once per
        // OnNextBeat.
        void OnBeat()
        {
            action?.Invoke();
            beatEvent.OnEventRaised -= OnBeat;
        }
    }
}
