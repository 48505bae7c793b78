/*
 * Shows a tutorial popup through CommonScenarioUtility and finishes when the popup's callback
 * runs. A video player handed to PrepareVideoPlayer beforehand is passed along with it. Otherwise
 * null is passed.
 */
using System;
using DG.Tweening;
using MibeNo.Utility;
using UnityEngine;
using UnityEngine.Video;

namespace LevelFlow
{
    [Serializable]
    public class TutorialPopupSegment : ILevelFlowSegment
    {
        [SerializeField] private TutorialPopupContentData tutorialPopup = default;

        LevelFlowContext levelFlowContext;
        VideoPlayer preparedVideoPlayer;

        public void Configure(LevelFlowContext levelFlowContext, ITimelinePlaythroughObserver timelinePlaythroughObserver)
        {
            this.levelFlowContext = levelFlowContext;
        }

        public void StartSegment(SegmentPlayContext segmentPlayContext, Action onFinished)
        {
            levelFlowContext.CommonScenarioUtility.ShowTutorialPopup(tutorialPopup, onFinished, preparedVideoPlayer);
        }

        public void PrepareVideoPlayer(VideoPlayer videoPlayer)
        {
            // Passing the same player again returns early, so the content's PrepareVideoPlayer
            // runs only once per player.
            if (preparedVideoPlayer == videoPlayer)
            {
                return;
            }

            preparedVideoPlayer = videoPlayer;

            tutorialPopup.PrepareVideoPlayer(videoPlayer);
        }

        /// <summary>
        /// Used by LevelFlowSegmentContainer.SetAsTutorialSegment; it does not reset an already
        /// prepared video player.
        /// </summary>
        public void SetTutorial(TutorialPopupContentData tutorialPopupContentData)
        {
            tutorialPopup = tutorialPopupContentData;
        }
    }
}
