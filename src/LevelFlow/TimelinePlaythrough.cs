/*
 * Collects listeners for segment-finished and timeline-cancelled events and calls them in
 * registration order whenever the player notifies.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace LevelFlow
{
    public class TimelinePlaythrough : ITimelinePlaythroughObserver
    {
        List<Action<LevelFlowSegmentContainer>> segmentFinishedListeners = new List<Action<LevelFlowSegmentContainer>>();
        List<Action> timelineCanceledListeners = new List<Action>();

        public void AddSegmentFinishedListener(Action<LevelFlowSegmentContainer> action)
        {
            segmentFinishedListeners.Add(action);
        }

        public void AddTimelineCanceledListener(Action action)
        {
            timelineCanceledListeners.Add(action);
        }

        public void NotifySegmentFinished(LevelFlowSegmentContainer segment)
        {
            // Iterates over a copy, so a listener that registers another listener during
            // notification does not break the loop. The new listener first runs on the next
            // notification.
            foreach (var listener in segmentFinishedListeners.ToList())
            {
                // Null listeners are skipped.
                listener?.Invoke(segment);
            }
        }

        public void NotifyTimelineCanceled()
        {
            foreach (var listener in timelineCanceledListeners.ToList())
            {
                listener?.Invoke();
            }
        }
    }
}
