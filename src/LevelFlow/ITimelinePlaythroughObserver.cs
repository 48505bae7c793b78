/*
 * Declares registration of listeners for finished segments and for timeline cancellation.
 */
using System;

namespace LevelFlow
{
    public interface ITimelinePlaythroughObserver
    {
        void AddSegmentFinishedListener(Action<LevelFlowSegmentContainer> action);
        void AddTimelineCanceledListener(Action action);
    }
}
