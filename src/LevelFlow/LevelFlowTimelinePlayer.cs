/*
 * Plays a list of level flow segments one after another. Configure must run before Play, because
 * it stores the segment list, builds the shared LevelFlowContext, creates a fresh
 * TimelinePlaythrough and configures the segments. Play then starts at a chosen index. Each
 * segment's finish callback only sets a flag, and Update sees that flag and starts the next
 * segment on a later frame. Cancel stops the current segment, resets the index and notifies the
 * playthrough's cancel listeners.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace LevelFlow
{
    public class LevelFlowTimelinePlayer : MonoBehaviour
    {
        IReadOnlyList<LevelFlowSegmentContainer> timelineSegments;

        /// <summary>
        /// The finish callback sets this and Update consumes it, so the next segment starts from
        /// the frame loop rather than inside the finishing segment's call.
        /// </summary>
        bool readyForNextSegment;
        LevelFlowContext levelFlowContext;
        Action<LevelFlowSegmentType, int> onSegmentStarted;
        Action<LevelFlowSegmentType, int> onSegmentFinished;

        /// <summary>
        /// Index of the running segment. It is -1 before Play and after Cancel, and equal to or
        /// past Count once the timeline is done.
        /// </summary>
        int segmentIndex = -1;
        /// <summary>
        /// Segments finished since the last Play, in finish order. Each new segment receives a copy
        /// of this list through SegmentPlayContext.
        /// </summary>
        List<LevelFlowSegmentContainer> playedSegments = new List<LevelFlowSegmentContainer>();

        /// <summary>
        /// ElementAtOrDefault yields null for -1 or for any index past the end, so this is false
        /// both before starting and after the last segment.
        /// </summary>
        public bool InProgress => CurrentSegment != null;
        public bool Completed => segmentIndex >= timelineSegments.Count;
        public int CurrentSegmentIndex => segmentIndex;
        public IReadOnlyList<LevelFlowSegmentContainer> TimelineSegments => timelineSegments;

        LevelFlowSegmentContainer CurrentSegment => timelineSegments.ElementAtOrDefault(segmentIndex);

        TimelinePlaythrough currentTimelinePlaythrough;

        public void Configure(IReadOnlyList<LevelFlowSegmentContainer> timelineSegments, Level level, LevelConfig levelConfig,
            IReadOnlyList<EnemiesGroupsSpawner.Config> enemyGroupsSpawnerConfigs,
            Action onLevelExitRequested,
            Action onCombatStart = null, Action onCombatEnd = null)
        {
            if (this.timelineSegments != null)
            {
                Debug.LogError("Timeline cancelling not implemented");
            }

            this.timelineSegments = timelineSegments;

            var currentScenarioInstance = GetComponentInParent<DefaultLevelInstance>();
            var gameplayManager = Singleton<GameplayManager>.GetInstance();

            // Packs subscribe and unsubscribe on the manager's OnSignalSent event into one value,
            // so the context carries both operations together.
            ActionReference<string> onSignalSentReference = new ActionReference<string>(
            (a) => { gameplayManager.OnSignalSent += a; },
            (a) => { gameplayManager.OnSignalSent -= a; });

            levelFlowContext = new LevelFlowContext(level, currentScenarioInstance,
                levelConfig,
                GetComponentInParent<CommonScenarioUtility>(),
                gameplayManager.DialogueManager,
                gameplayManager.CombatManager,
                onLevelExitRequested,
                onSignalSentReference,
                gameplayManager,
                onCombatStart, onCombatEnd,
                enemyGroupsSpawnerConfigs);

            TimelinePlaythrough timelinePlaythrough = new TimelinePlaythrough();
            currentTimelinePlaythrough = timelinePlaythrough;

            // Skip ignores a negative count, so on the first call (segmentIndex -1) every segment
            // is configured. After progress, earlier segments are left out: index 3 keeps segments
            // 3 onward.
            var segmentsToPlay = timelineSegments.Skip(segmentIndex).ToArray();

            foreach (var segment in segmentsToPlay)
            {
                segment.Configure(levelFlowContext, timelinePlaythrough);
            }

            // Only the first tutorial popup is prepared up front. Each later one is prepared when
            // some segment before it finishes.
            var tutorialPopSegment = segmentsToPlay.FirstOrDefault(x => x.SegmentType == LevelFlowSegmentType.TutorialPopupSegment);

            if (tutorialPopSegment != null)
            {
                tutorialPopSegment.TutorialPopupSegment.PrepareVideoPlayer(gameplayManager.TutorialVideoPlayer);

                timelinePlaythrough
                    .AddSegmentFinishedListener((LevelFlowSegmentContainer finishedSegment) =>
                    {
                        // If the finished segment is not in segmentsToPlay, FindIndex returns -1,
                        // so Skip(0) searches again from the first segment.
                        int finishedSegmentIndex = System.Array.FindIndex(segmentsToPlay, (x) => x == finishedSegment);

                        var nextTutorialSegment = segmentsToPlay
                            .Skip(finishedSegmentIndex + 1)
                            .FirstOrDefault(x => x.SegmentType == LevelFlowSegmentType.TutorialPopupSegment);

                        if (nextTutorialSegment != null)
                        {
                            nextTutorialSegment.TutorialPopupSegment.PrepareVideoPlayer(gameplayManager.TutorialVideoPlayer);
                        }
                    });
            }
        }

        public void Play(Action<LevelFlowSegmentType, int> onSegmentStarted = null, Action<LevelFlowSegmentType, int> onSegmentFinished = null, int startingIndex = 0)
        {
            this.onSegmentStarted = onSegmentStarted;
            this.onSegmentFinished = onSegmentFinished;

            // Negative starts are clamped to 0. The index is set one below the start because
            // StartNextSegment increments first: startingIndex 2 gives 1, then 2.
            startingIndex = Mathf.Max(startingIndex, 0);

            playedSegments.Clear();
            segmentIndex = startingIndex - 1;
            StartNextSegment();
        }

        public void Cancel()
        {
            if (CurrentSegment != null)
            {
                CurrentSegment.Cancel();
                // Resetting to -1 makes InProgress false, and a pending readyForNextSegment flag
                // is cleared.
                segmentIndex = -1;
                readyForNextSegment = false;
            }

            // Cancel listeners are notified even when no segment was running.
            currentTimelinePlaythrough?.NotifyTimelineCanceled();
        }

        public void RequestBossSpawn()
        {
            // Only the first BossFight segment is used, and with none, nothing happens.
            timelineSegments.FirstOrDefault(x => x.SegmentType == LevelFlowSegmentType.BossFight)?
                .BossFightSegment.SpawnBoss();
        }

        void Update()
        {
            if (readyForNextSegment)
            {
                StartNextSegment();
            }
        }

        void StartNextSegment()
        {
            readyForNextSegment = false;

            segmentIndex++;

            // Past the end nothing starts, which leaves Completed true and InProgress false.
            if (segmentIndex >= timelineSegments.Count)
            {
                return;
            }
            Debug.Log($"Started timeline segment - index {segmentIndex}");
            var segment = timelineSegments[segmentIndex];
            segment.StartSegment(() =>
            {
                // Ignores callbacks from a segment that is no longer current, such as one
                // finishing after Cancel reset the index to -1.
                if (CurrentSegment != segment)
                {
                    return;
                }
                readyForNextSegment = true;
                // The segment is recorded before notification, so the next segment's
                // SegmentPlayContext includes it.
                playedSegments.Add(segment);
                currentTimelinePlaythrough.NotifySegmentFinished(segment);
                onSegmentFinished?.Invoke(segment.SegmentType, segmentIndex);
            }, new SegmentPlayContext(playedSegments));

            // This runs after StartSegment returns, so a segment that finishes synchronously
            // inside StartSegment reports finished before started.
            onSegmentStarted?.Invoke(segment.SegmentType, segmentIndex);
        }
    }
}
