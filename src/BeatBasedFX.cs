/*
 * Base for beat-driven effects: Start takes the rhythm context from the game manager, adds its own
 * events consumer, routes every visual event to OnBeatAction, then calls OnStartAction; subclasses
 * fill in the start, destroy, per-frame and beat hooks.
 */
using UnityEngine;

public abstract class BeatBasedFX : MonoBehaviour
{
    private TimedEventsQueueConsumer eventsConsumer;

    private RythmContext RhythmContext { get; set; }
    private TimedEventsQueue TimedEventsQueue
    {
        get { return RhythmContext.TimedEventsQueue; }
    }
    protected BeatSystem BeatSystem
    {
        get { return RhythmContext.BeatSystem; }
    }
    private LatencySettings LatencySettings
    {
        get { return RhythmContext.LatencySettings; }
    }
    
    private void Start()
    {
        RhythmContext = GameManager.Instance.RhythmContext;
        
        eventsConsumer = gameObject.AddComponent<TimedEventsQueueConsumer>();
        eventsConsumer.Init(RhythmContext.TimedEventsQueue, RhythmContext.TimeContext, RhythmContext.LatencySettings);
        
        eventsConsumer.RegisterVisualEventAction(_ => { OnBeatAction(); });
        
        OnStartAction();
    }

    protected abstract void OnStartAction();
    
    private void OnDestroy()
    {
        OnDestroyAction();
    }

    protected abstract void OnDestroyAction();

    private void Update()
    {
        OnUpdateAction();
    }

    protected virtual void OnUpdateAction() { }

    protected abstract void OnBeatAction();
    
    /// <summary>
    /// Valid only after Start, because the consumer is created there.
    /// </summary>
    protected float GetTimeToNextEvent()
    {
        return eventsConsumer.GetTimeToNextVisualEvent();
    }
}
