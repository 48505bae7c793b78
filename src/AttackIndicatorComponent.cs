/*
 * Spawns UI warning indicators for enemy attacks. When a prepare event's window closes or its beat
 * arrives, one indicator is created for the timed event that follows it, which is treated as the
 * attack's landing, and the indicator is keyed by that event. When the landing event's next window
 * closes, the indicator shows a response or a miss, depending on the attack hit check, and is
 * destroyed one second later. Stuns, death and interrupted sequences cancel every indicator, and a
 * single indicator can also be removed by its event. User must carry an EnemyController by Start,
 * because that controller's events are subscribed there and unsubscribed in OnDestroy.
 */
using DG.Tweening;
using System.Collections.Generic;
using MibeNo.Audio;
using MibeNo.Utility;
using UnityEngine;
using Utility;
using Utility.Events;

public class AttackIndicatorComponent : MonoBehaviour, IEnemyAttackComponent, IAttackLifeCycleComponent
{
    [SerializeField]
    private AttackHit attackHit;

    [SerializeField]
    private AttackWarningIndicator warningIndicatorPrefab;

    [field: SerializeField] 
    public GameObject User { get; set; }
    
    [SerializeField]
    private ValueProvider<RythmContext> rythmContextProvider;

    [SerializeField]
    private ValueProvider<TimeContext> timeContextProvider;

    private EnemyController enemyController;

    /// <summary>
    /// Maps each landing event to its live indicator; an entry leaves on response, interrupt, clear
    /// or destroy.
    /// </summary>
    private Dictionary<TimedEvent, AttackWarningIndicator> attackWarningIndicators = new Dictionary<TimedEvent, AttackWarningIndicator>();
    
    private double attackPrepareTime;

    private BeatSystem BeatSystem => rythmContextProvider.Result.GetValue().BeatSystem;
    private TimedEventsQueue TimedEventsQueue => rythmContextProvider.Result.GetValue().TimedEventsQueue;
    private LatencySettings LatencySettings => rythmContextProvider.Result.GetValue().LatencySettings;
    private TimeContext TimeContext => rythmContextProvider.Result.GetValue().TimeContext;

    private GameplayUI gameplayUI;
    /// <summary>
    /// The landing event that most recently received an indicator.
    /// </summary>
    private TimedEvent lastTimedEventConsumedForWarning;
    private TimedEvent attackLandEvent;

    private void Awake()
    {
        // Cached in Awake so that indicators can be parented under the gameplay UI's warning rect.
        gameplayUI = Singleton<GameplayManager>.GetInstance().GameplayUI;
    }

    private void Start()
    {
        // Throws if User is unassigned or has no EnemyController.
        enemyController = User.GetComponent<EnemyController>();
        enemyController.Stun.OnStunned += ClearIndicators;
        enemyController.Entity.OnDied += ClearIndicators;
        enemyController.SequenceController.OnSequenceInterrupted += ClearIndicators;
    }

    private void OnDestroy()
    {
        // Indicators live under the gameplay UI rather than under this object, so they must be
        // destroyed explicitly.
        foreach (AttackWarningIndicator indicator in attackWarningIndicators.Values)
        {
            if (indicator.gameObject != null)
            {
                Destroy(indicator.gameObject);
            }
        }
        
        attackWarningIndicators.Clear();
        enemyController.Stun.OnStunned -= ClearIndicators;
        enemyController.Entity.OnDied -= ClearIndicators;
        enemyController.SequenceController.OnSequenceInterrupted -= ClearIndicators;
    }

    public void OnPerform(IReadOnlyList<Entity> targets)
    {
    }

    public void Prepare(TimedEvent timedEvent)
    {
    }

    public void OnWindowClose(TimedEvent timedEvent)
    {
        // GetNextItem supplies the event after the prepare event; that event becomes the landing
        // event the warning is keyed by.
        ShowIncomingAttackWarning(timedEvent, TimedEventsQueue.TimedEvents.GetNextItem(timedEvent));
    }

    public void OnBeat(TimedEvent timedEvent)
    {
        ShowIncomingAttackWarning(timedEvent, TimedEventsQueue.TimedEvents.GetNextItem(timedEvent));
    }

    private void ShowIncomingAttackWarning(TimedEvent attackPrepareTimedEvent, TimedEvent attackLandTimedEvent)
    {
        // Window close and beat can both fire for the same prepare event, and this return stops
        // the second call; without it, Dictionary.Add would throw on the duplicate key.
        if (lastTimedEventConsumedForWarning == attackLandTimedEvent)
            return;

        TimeRange attackTime = attackLandTimedEvent.TimeRange;

        AttackWarningIndicator attackWarningIndicator = Instantiate(warningIndicatorPrefab, gameplayUI.WarningIndicatorsRect);
        // As first sibling, the new indicator is drawn behind the indicators already in the rect.
        attackWarningIndicator.transform.SetAsFirstSibling();

        attackWarningIndicator.Init(timeContextProvider, rythmContextProvider, User.transform);
        // Both the landing event's target time and its window end are shifted by the visual
        // latency offset; for example, a target of 10.0 s, an end of 10.2 s and an offset of 0.05
        // s give 10.05 s and 10.25 s.
        attackWarningIndicator.ShowIncomingAttack(attackTime.TargetTime+ LatencySettings.VisualOffsetRelativeToTimedEvents, attackTime.End + LatencySettings.VisualOffsetRelativeToTimedEvents);
        attackWarningIndicators.Add(attackLandTimedEvent, attackWarningIndicator);
        lastTimedEventConsumedForWarning = attackLandTimedEvent;
    }

    /// <summary>
    /// Builds an indicator the same way, but neither shows nor tracks it, so the caller owns its
    /// lifetime.
    /// </summary>
    public AttackWarningIndicator CreateIndicator()
    {
        AttackWarningIndicator attackWarningIndicator = Instantiate(warningIndicatorPrefab, gameplayUI.WarningIndicatorsRect);
        attackWarningIndicator.transform.SetAsFirstSibling();

        attackWarningIndicator.Init(timeContextProvider, rythmContextProvider, User.transform);
        return attackWarningIndicator;
    }

    public void OnNextWindowClose(TimedEvent timedEvent, AttackResponse attackResponse, double time)
    {
        if (attackWarningIndicators.ContainsKey(timedEvent))
        {
            // With no AttackHit assigned, every response counts as correct.
            if (attackHit == null || attackHit.IsResponseCorrect(attackResponse))
            {
                attackWarningIndicators[timedEvent].ShowResponse(time);
            }
            else
            {
                attackWarningIndicators[timedEvent].ShowMissed();
            }

            // The one-second delay leaves the response or miss visible for a moment; the entry is
            // removed at once, so later calls for this event find nothing.
            Destroy(attackWarningIndicators[timedEvent].gameObject, 1f);
            attackWarningIndicators.Remove(timedEvent);
        }
    }

    public void OnInterrupt()
    {
    }

    public void InterruptAtEvent(TimedEvent timedEvent)
    {
        if (attackWarningIndicators.TryGetValue(timedEvent, out AttackWarningIndicator indicator))
        {
            // Unlike the response path, no response or miss is shown here.
            indicator.Destroy();
            attackWarningIndicators.Remove(timedEvent);
        }
    }

    private void ClearIndicators()
    {
        foreach (AttackWarningIndicator indicator in attackWarningIndicators.Values)
        {
            // Each indicator is cancelled and disabled at once, and its object is destroyed three
            // seconds later. The map is then emptied, so later window-close calls ignore these
            // events.
            indicator.Cancel();
            indicator.enabled = false;
            Destroy(indicator.gameObject, 3f);
        }
        attackWarningIndicators.Clear();
    }
}
