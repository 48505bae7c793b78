/*
 * Draws two sight lines from a point 1.4 units above the user toward a point 1.3 units above the
 * player. They show from the close of one attack window until the target time of the next queued
 * event. Their far ends start apart and converge as that time approaches, and the lines are hidden
 * at the next window close or when the sequence is interrupted.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Utility;

public class RangeAttackIndicator : MonoBehaviour, IEnemyAttackComponent, IAttackLifeCycleComponent
{
    public GameObject User { get; set; }
    [SerializeField] private GameObject user;
    [SerializeField] private ValueProvider<RythmContext> rythmContextProvider;
    [SerializeField] private ValueProvider<CombatManager> combatManagerProvider;
    [SerializeField] private LineRenderer sightLine1;
    [SerializeField] private LineRenderer sightLine2;

    private Coroutine sightLinesCoro;

    private RythmContext RhythmContext => rythmContextProvider.Result.GetValue();
    private CombatManager CombatManager => combatManagerProvider.Result.GetValue();

    private void Awake()
    {
        sightLine1.gameObject.SetActive(false);
        sightLine2.gameObject.SetActive(false);
    }

    private void LateUpdate()
    {
        // The near ends are moved every frame, even while the lines are hidden, so they track the
        // user; only UpdateSightlines sets the far ends.
        sightLine1.SetPosition(0, user.transform.position + Vector3.up * 1.4f);
        sightLine2.SetPosition(0, user.transform.position + Vector3.up * 1.4f);
    }

    public void OnPerform(IReadOnlyList<Entity> targets)
    {
    }

    public void Prepare(TimedEvent timedEvent)
    {
    }

    public void OnWindowClose(TimedEvent timedEvent)
    {
        // The lines run until the event that follows the one whose window just closed.
        var nextItem = RhythmContext.TimedEventsQueue.TimedEvents.GetNextItem(timedEvent);
        Show((float)nextItem.TimeRange.TargetTime);
    }

    void IEnemyAttackComponent.OnNextWindowClose(TimedEvent timedEvent, AttackResponse attackResponse, double time)
    {
        Hide();
    }

    public void Show(float targetTime)
    {
        // Any running coroutine is stopped first, so only one drives the lines.
        if (sightLinesCoro != null)
        {
            StopCoroutine(sightLinesCoro);
        }
        sightLinesCoro = StartCoroutine(SightlinesCoro(targetTime));
    }

    private IEnumerator SightlinesCoro(double targetTime)
    {
        sightLine1.gameObject.SetActive(true);
        sightLine2.gameObject.SetActive(true);
        while (RhythmContext.TimeContext.PreciseTime < targetTime)
        {
            // The spread shrinks by ten units per second of remaining time, shifted by the visual
            // latency offset; e.g. 0.3 s left with no offset gives a gap of 3.
            var gap = (float) ((targetTime + RhythmContext.LatencySettings.VisualOffsetRelativeToTimedEvents - RhythmContext.TimeContext.PreciseTime) * 10d);
            UpdateSightlines(gap);
            yield return null;
        }
        sightLine1.gameObject.SetActive(false);
        sightLine2.gameObject.SetActive(false);
    }

    public void Hide()
    {
        if (sightLinesCoro != null)
        {
            StopCoroutine(sightLinesCoro);
        }
        sightLine1.gameObject.SetActive(false);
        sightLine2.gameObject.SetActive(false);
    }

    private void UpdateSightlines(float gap)
    {
        var offsetToPlayer = CombatManager.Player.transform.position + Vector3.up * 1.3f - (user.transform.position + Vector3.up * 1.4f);
        // Crossing the direction to the player with up gives a sideways axis, and the two far ends
        // sit gap/2 on either side of the player point.
        var right = Vector3.Cross(offsetToPlayer.normalized, Vector3.up);
        sightLine1.SetPosition(1, user.transform.position + Vector3.up * 1.4f + offsetToPlayer + right * gap / 2);
        sightLine2.SetPosition(1, user.transform.position + Vector3.up * 1.4f + offsetToPlayer - right * gap / 2);
    }

    void IAttackLifeCycleComponent.OnSequenceActionInterrupt()
    {
        Hide();
    }
}
