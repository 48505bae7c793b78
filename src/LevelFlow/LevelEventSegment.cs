/*
 * Performs a configured LevelCustomEvent, either at once or after a DOTween delayed call, and then
 * finishes the segment. The event receives the context's exit request and the gameplay manager's
 * signal sender as the actions it may trigger.
 */
using System;
using DG.Tweening;
using UnityEngine;

namespace LevelFlow
{
    [Serializable]
    public class LevelEventSegment : ILevelFlowSegment
    {
        [SerializeField] private bool delayed = false;
        [SerializeField] private float delayDuration = 1;
        [SerializeField] private LevelCustomEvent levelEvent = new LevelCustomEvent();

        LevelFlowContext levelFlowContext;
        Tween delayTween;

        public void Configure(LevelFlowContext levelFlowContext, ITimelinePlaythroughObserver timelinePlaythroughObserver)
        {
            this.levelFlowContext = levelFlowContext;
        }

        public void StartSegment(SegmentPlayContext segmentPlayContext, Action onFinished)
        {
            if (delayed)
            {
                // The tween is kept so that Cancel can kill it. Killing it before it fires skips
                // both the event and onFinished.
                delayTween = DOVirtual.DelayedCall(delayDuration, () =>
                {
                    levelEvent.Perform(levelFlowContext.NotifyExitRequested, levelFlowContext.GameplayManager.SendSignal);
                    onFinished?.Invoke();
                });
            }
            else
            {
                levelEvent.Perform(levelFlowContext.NotifyExitRequested, levelFlowContext.GameplayManager.SendSignal);
                onFinished?.Invoke();
            }
        }

        public void Cancel()
        {
            if (delayTween.IsActive())
            {
                delayTween.Kill();
            }
        }

        /// <summary>
        /// Called by LevelFlowSegmentContainer.SetAsEndLevelEvent to add a level-end action to this
        /// segment's event.
        /// </summary>
        public void AddLevelEndAction()
        {
            levelEvent.AddLevelEndAction();
        }
    }
}
