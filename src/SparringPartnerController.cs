/*
 * Sparring partner behaviour whose mode flags are switched by Sparring through StartAttacking,
 * StopAttacking and StartResponding. It listens to closed time windows from TimeWindowManager and
 * a between-beats event. Subscriptions are made in Start and removed in OnDestroy.
 */
using System.Linq;
using EnemySequencesSystem;
using UnityEngine;
using Utility.Events;

public class SparringPartnerController : MonoBehaviour
{
    [SerializeField] private TimeWindowManager timeWindowManager;

    [SerializeField] private VoidEvent onBetweenBeatsEvent;

    [SerializeField] private VoidEvent onBeatStartEvent;
    [SerializeField] private WindowResultEvent onBeatEndEvent;

    [SerializeField] private EnemyActionDefinition lightAttackActionDef;
    [SerializeField] private CombatToolkit combatToolkit;

    private bool attacking;
    private bool responding;
    private bool responseScheduled;

    private void Start()
    {
        onBetweenBeatsEvent.OnEventRaised += OnBetweenBeats;

        timeWindowManager.OnWindowClosedWArgs += OnWindowClosed;
    }

    private void OnDestroy()
    {
        onBetweenBeatsEvent.OnEventRaised -= OnBetweenBeats;
        timeWindowManager.OnWindowClosedWArgs -= OnWindowClosed;
    }

    private void OnWindowClosed(TimeWindowManager.WindowResult result)
    {
        // Only in responding mode, and only when the player's attack hit this object's own Entity,
        // is a response marked as scheduled.
        if (responding && result.PlayerAttackResult != null && result.PlayerAttackResult.TargetHits.Any(x => x.Entity == GetComponent<Entity>()))
        {
            responseScheduled = true;
        }
    }

    private void OnBetweenBeats()
    {
    }

    public void StartAttacking()
    {
        attacking = true;
    }

    public void StopAttacking()
    {
        attacking = false;
    }

    public void StartResponding()
    {
        responding = true;
    }
}
