/*
 * Declares a level flow segment that is configured with a context and a timeline observer, then
 * started with a completion callback.
 */
using System;

namespace LevelFlow
{
    public interface ILevelFlowSegment 
    {
        void Configure(LevelFlowContext levelFlowContext, ITimelinePlaythroughObserver timelinePlaythroughObserver);
        void StartSegment(SegmentPlayContext segmentPlayContext, Action onFinished);
    }
}
