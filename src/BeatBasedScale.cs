/*
 * Pulses the object's scale every beat, reading each frame the time left to the next visual event
 * from a consumer it adds on Start.
 */
using UnityEngine;

public class BeatBasedScale : MonoBehaviour
{
    [SerializeField] private float startScale = 1f;
    [SerializeField] private float endScale = 2f;

    [SerializeField]
    private ValueProvider<RythmContext> rhythmContextProvider;

    private TimedEventsQueue TimedEventsQueue
    {
        get { return rhythmContextProvider.Result.GetValue().TimedEventsQueue; }
    }

    private LatencySettings LatencySettings
    {
        get { return rhythmContextProvider.Result.GetValue().LatencySettings; }
    }
    
    private TimeContext TimeContext
    {
        get { return rhythmContextProvider.Result.GetValue().TimeContext; }
    }
    
    private TimedEventsQueueConsumer timedEventsConsumer;
    
    private void Start()
    {
        timedEventsConsumer = gameObject.AddComponent<TimedEventsQueueConsumer>();
        timedEventsConsumer.Init(TimedEventsQueue, TimeContext, LatencySettings);
    }

    private void Update()
    {
        // Progress runs from 0 one full beat before the event to 1 at the event. With 0.5 s per
        // beat and 0.125 s left, progress is 0.75 and the scale is 1.75 between 1 and 2. Because
        // the lerp is unclamped, the scale overshoots whenever more than a beat is left.
        float progressToNextBeat = 1 - (timedEventsConsumer.GetTimeToNextVisualEvent() / 
                                        rhythmContextProvider.Result.GetValue().BeatSystem.SecondsPerBeat);

        transform.localScale = Vector3.one * Mathf.LerpUnclamped(startScale, endScale, progressToNextBeat);
    }
}
