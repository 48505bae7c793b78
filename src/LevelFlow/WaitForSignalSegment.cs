/*
 * Finishes when a signal equal to the configured string is sent through the context's
 * onSignalSent. StartSegment stores the finish callback and subscribes. The handler unsubscribes
 * before finishing, so one match completes the segment once. Cancel removes the subscription.
 */
using System;
using MibeNo.Utility;
using UnityEngine;

namespace LevelFlow
{
    [Serializable]
    public class WaitForSignalSegment : ILevelFlowSegment
    {
        [SerializeField] private string signal = default;

        LevelFlowContext levelFlowContext;
        Action onFinished;

        public void Configure(LevelFlowContext levelFlowContext, ITimelinePlaythroughObserver timelinePlaythroughObserver)
        {
            this.levelFlowContext = levelFlowContext;
        }

        public void StartSegment(SegmentPlayContext segmentPlayContext, Action onFinished)
        {
            this.onFinished = onFinished;
            levelFlowContext.onSignalSent.Subscribe(OnSignalSent);
        }

        public void Cancel()
        {
            // levelFlowContext is null until Configure runs, and then there is no subscription to
            // remove.
            if (levelFlowContext != null)
            {
                levelFlowContext.onSignalSent.Unsubscribe(OnSignalSent);
            }
        }

        void OnSignalSent(string sentSignal)
        {
            // C# string equality is ordinal; any other signal leaves the segment waiting.
            if (sentSignal == signal)
            {
                levelFlowContext.onSignalSent.Unsubscribe(OnSignalSent);
                onFinished?.Invoke();
            }
        }
    }
}
