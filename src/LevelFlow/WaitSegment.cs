/*
 * Finishes after a fixed duration by using a DOTween delayed call. Cancel kills the pending tween,
 * so onFinished never runs.
 */
using System;
using DG.Tweening;
using UnityEngine;

namespace LevelFlow
{
    [Serializable]
    public class WaitSegment : ILevelFlowSegment
    {
        [SerializeField] private float duration = 1;

        Tween delayTween;

        public void Configure(LevelFlowContext levelFlowContext, ITimelinePlaythroughObserver timelinePlaythroughObserver)
        {
        }

        public void StartSegment(SegmentPlayContext segmentPlayContext, Action onFinished)
        {
            // DOVirtual.DelayedCall measures duration in seconds. Each start overwrites the stored
            // tween, so Cancel affects only the latest one.
            delayTween = DOVirtual.DelayedCall(duration, () =>
            {
                onFinished?.Invoke();
            });
        }

        public void Cancel()
        {
            if (delayTween.IsActive())
            {
                delayTween.Kill();
            }
        }
    }
}
