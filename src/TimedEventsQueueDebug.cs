/*
 * Draws a debug strip of indicators for the first eventsCount queued events, giving each its own
 * horizontal band and placing it horizontally by how far its target time lies from the current
 * frame's start.
 */
using System.Linq;
using MibeNo.Utility;
using UnityEngine;

public class TimedEventsQueueDebug : MonoBehaviour
{
    [SerializeField]
    private FieldPool<RectTransform> eventIndicatorsPool;

    private void Awake()
    {
        eventIndicatorsPool.Init();
    }

    public void DisplayTimedEvents(TimedEventsQueue timedEventsQueue, TimeContext timeContext, int eventsCount)
    {
        var eventsToDisplay = timedEventsQueue.TimedEvents.Take(eventsCount).ToList();
        eventIndicatorsPool.PrepareInstances(eventsToDisplay.Count);

        for (int i = 0; i < eventIndicatorsPool.Instances.Count; i++)
        {
            // Pool instances beyond the events shown are hidden rather than destroyed.
            eventIndicatorsPool.Instances[i].gameObject.SetActive(i < eventsToDisplay.Count);
        }

        for (int i = 0; i < eventsToDisplay.Count; i++)
        {
            RectTransform instance = eventIndicatorsPool.Instances[i];
            TimedEvent timedEvent = eventsToDisplay[i];

            // Band i spans from 1-(i+1)/n to 1-i/n vertically, e.g. n=4 and i=0 gives 0.75 to 1,
            // so the first event is on top.
            instance.anchorMin = new Vector2(0.5f, 1 - (i + 1f) / eventsToDisplay.Count);
            instance.anchorMax = new Vector2(0.5f, 1 - i / (float)eventsToDisplay.Count);
            instance.offsetMin = new Vector2(instance.offsetMin.x, 0);
            instance.offsetMax = new Vector2(instance.offsetMax.x, 0);
            float time = (float)(timedEvent.TimeRange.TargetTime - timeContext.TimeAtFrameStart);
            // Scale of 50 units per second; events ahead go right of centre, passed ones left.
            instance.anchoredPosition = new Vector2(time * 50, 0);
        }
    }
}
