/*
 * Hands every segment call to a serialized CustomSegmentImplementation, so a level can supply its
 * own step logic under the CustomSegment type.
 */
using System;
using UnityEngine;

namespace LevelFlow
{
    [Serializable]
    public class CustomSegment : ILevelFlowSegment
    {
        /// <summary>
        /// Must be assigned before Configure runs; each method forwards to it unchanged.
        /// </summary>
        [SerializeField] CustomSegmentImplementation implementation = default;

        public void Configure(LevelFlowContext levelFlowContext, ITimelinePlaythroughObserver timelinePlaythroughObserver)
        {
            implementation.Configure(levelFlowContext, timelinePlaythroughObserver);
        }

        public void StartSegment(SegmentPlayContext segmentPlayContext, Action onFinished)
        {
            implementation.StartSegment(segmentPlayContext, onFinished);
        }

        public void Cancel()
        {
            implementation.Cancel();
        }
    }
}
