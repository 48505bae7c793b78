using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;

/// <summary>
/// Pulses the scale of the target on every visual beat of the game's rhythm: it jumps to
/// pulseScale on the beat and eases back to its own scale before the next one. Any registered
/// deactivator, on this pulse or globally on all of them, stops the pulsing.
/// </summary>
public class PulseScaleToBeat : MonoBehaviour
{
    /// <summary>
    /// While any is registered, every pulse is off. Adding the same object twice counts once.
    /// </summary>
    private static readonly HashSet<object> globalDeactivators = new HashSet<object>();
    private static readonly HashSet<PulseScaleToBeat> allPulses = new HashSet<PulseScaleToBeat>();

    [SerializeField] private Transform target;
    [SerializeField] private float pulseScale = 1.15f;
    [SerializeField] private Ease ease = Ease.OutCubic;

    private readonly HashSet<object> deactivators = new HashSet<object>();

    private Vector3 baseScale;
    private RythmContext rhythmContext;
    private TimedEventsQueueConsumer timedEventsConsumer;

    private bool Active => deactivators.Count == 0 && globalDeactivators.Count == 0;

    public static void RegisterGlobalDeactivator(object deactivator)
    {
        globalDeactivators.Add(deactivator);

        foreach (PulseScaleToBeat pulse in allPulses)
        {
            pulse.RestoreBaseScale();
        }
    }

    public static void UnregisterGlobalDeactivator(object deactivator)
    {
        globalDeactivators.Remove(deactivator);
    }

    private void Awake()
    {
        if (target == null)
        {
            target = transform;
        }

        baseScale = target.localScale;
        allPulses.Add(this);
    }

    private void Start()
    {
        if (GameManager.Instance == null)
        {
            return;
        }

        rhythmContext = GameManager.Instance.RhythmContext;
        timedEventsConsumer = gameObject.AddComponent<TimedEventsQueueConsumer>();
        timedEventsConsumer.Init(rhythmContext.TimedEventsQueue, rhythmContext.TimeContext, rhythmContext.LatencySettings);
    }

    private void OnDestroy()
    {
        allPulses.Remove(this);
    }

    private void Update()
    {
        if (!Active || timedEventsConsumer == null)
        {
            return;
        }

        // 0 on the beat and 1 just before the next one; the scale eases from the pulse back to the
        // base over that span.
        float normalizedTimeToNextBeat = 1 - (timedEventsConsumer.GetTimeToNextVisualEvent() / rhythmContext.BeatSystem.SecondsPerBeat);
        float easedTime = DOVirtual.EasedValue(0, 1, Mathf.Clamp01(normalizedTimeToNextBeat), ease);
        target.localScale = baseScale * Mathf.Lerp(pulseScale, 1f, easedTime);
    }

    /// <summary>
    /// Stops the pulsing until the owner unregisters; with restoreScale the target goes back to its
    /// own scale at once, otherwise it keeps the scale it has.
    /// </summary>
    public void RegisterDeactivator(object deactivator, bool restoreScale = true)
    {
        deactivators.Add(deactivator);

        if (restoreScale)
        {
            RestoreBaseScale();
        }
    }

    public void UnregisterDeactivator(object deactivator)
    {
        deactivators.Remove(deactivator);
    }

    private void RestoreBaseScale()
    {
        if (target != null)
        {
            target.localScale = baseScale;
        }
    }
}
