/*
 * An abstract MonoBehaviour base that lets a scene component act as a level flow segment.
 * Subclasses are configured with the level context and playthrough observer, started with a play
 * context and a finish callback, and can be cancelled.
 */
using System;
using UnityEngine;

namespace LevelFlow
{
    public abstract class CustomSegmentImplementation : MonoBehaviour, ILevelFlowSegment
    {
        public abstract void Configure(LevelFlowContext levelFlowContext, ITimelinePlaythroughObserver timelinePlaythroughObserver);
        public abstract void StartSegment(SegmentPlayContext segmentPlayContext, Action onFinished);
        public abstract void Cancel();
    }
}
