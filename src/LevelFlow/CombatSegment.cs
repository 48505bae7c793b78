/*
 * Plays one combat encounter from the level config and drives an optional tutorial alongside it.
 * StartSegment checks that the configured combat group exists and works out from the previous
 * segments whether this fight continues an earlier one. It then fires the context's combat-start
 * callback and hands the matching spawner config to CommonScenarioUtility.FightStart. The
 * completion callback ends the tutorial, fires combat-end, records an optional win and finishes
 * the segment. DisablableCombatTutorial forwards tutorial hooks only when a tutorial is set and
 * tutorials are globally enabled.
 */
using System;
using System.Linq;
using UnityEngine;
using MibeNo.MovementSystems;

namespace LevelFlow
{
    [Serializable]
    public class CombatSegment : ILevelFlowSegment
    {
        /// <summary>
        /// Index into both LevelConfig.CombatGroups and the context's EnemyGroupsSpawnerConfigs;
        /// the existence check in StartSegment looks only at CombatGroups.
        /// </summary>
        [SerializeField] private int combatGroupIndex = 0;
        [SerializeField] private CombatTutorial combatTutorial;
        [SerializeField] private bool isOptional = false;

        private const string CheckpointBehaviourTitle = "Checkpointbehaviour";
        [SerializeField] private Transform checkpointSpawnpoint = default;
        [SerializeField] private LevelCustomEvent onCheckpointLoaded = default;

        LevelFlowContext levelFlowContext;
        CombatManager combatManager;
        CommonScenarioUtility commonScenarioUtility;

        public int CombatGroupIndex => combatGroupIndex;
        public Transform CheckpointSpawnpoint => checkpointSpawnpoint;
        public LevelCustomEvent OnCheckpointLoaded => onCheckpointLoaded;

        public void Configure(LevelFlowContext levelFlowContext, ITimelinePlaythroughObserver timelinePlaythroughObserver)
        {
            this.levelFlowContext = levelFlowContext;
            combatManager = levelFlowContext.CombatManager;
            commonScenarioUtility = levelFlowContext.CommonScenarioUtility;
        }

        public void StartSegment(SegmentPlayContext segmentPlayContext, Action onFinished)
        {
            // A missing group is logged and the segment finishes at once, so the flow moves on
            // instead of waiting on a fight that never starts.
            if (levelFlowContext.LevelConfig.CombatGroups.ElementAtOrDefault(combatGroupIndex) == null)
            {
                Debug.LogError($"Combat group at index {combatGroupIndex} doesn't exist");
                onFinished?.Invoke();
                return;
            }

            // Example: previous segments ending in CombatSegment then WaitForSignalSegment count
            // as spawned from a checkpoint. Segments ending in CombatSegment count as continuing
            // combat. Either case sets isContinuation, which FightStart receives as its last
            // argument.
            bool isSpawnedFromCheckpoint = segmentPlayContext.PreviousSegments.Count >= 2 && segmentPlayContext.PreviousSegments[^1].SegmentType == LevelFlowSegmentType.WaitForSignalSegment && segmentPlayContext.PreviousSegments[^2].SegmentType == LevelFlowSegmentType.CombatSegment;
            bool isContinuingCombat = segmentPlayContext.PreviousSegments.Count >= 1 && segmentPlayContext.PreviousSegments[^1].SegmentType == LevelFlowSegmentType.CombatSegment;
            bool isContinuation = isSpawnedFromCheckpoint || isContinuingCombat;

            levelFlowContext.OnCombatStart?.Invoke();

            // The wrapper lets the tutorial hooks below be called without checks; it drops them
            // when no tutorial is set or tutorials are off.
            DisablableCombatTutorial combatTutorialWrap = new DisablableCombatTutorial(combatTutorial);
            combatTutorialWrap.OnCombatStart(combatManager);
            commonScenarioUtility.FightStart(levelFlowContext.EnemyGroupsSpawnerConfigs[combatGroupIndex], combatManager.Player.GetComponent<Player>(), () =>
            {
                combatTutorialWrap.OnCombatEnd();
                levelFlowContext.OnCombatEnd?.Invoke();
                // WonOptionalFight is set only on the completion path, before onFinished lets the
                // flow continue.
                if (isOptional)
                {
                    levelFlowContext.GameplayManager.GameplayLogic.GameplayEventsTracker.LevelStats.WonOptionalFight.SetValue(true);
                }
                onFinished?.Invoke();
            }, () =>
            {
                // The cancel path notifies only the tutorial; neither OnCombatEnd nor onFinished
                // runs.
                combatTutorialWrap.OnCombatCanceled();
            }, levelFlowContext.LevelConfig.StartWithMaxFlow, isContinuation);
        }

        public void Cancel()
        {
            // Cancels through the combat manager's shared FightManager, not through anything this
            // segment holds.
            combatManager.FightManager.Cancel();
        }
    }

    /// <summary>
    /// Decorator that forwards each ICombatTutorial hook only when a tutorial was given and
    /// GlobalSettings.TutorialsEnabled is true at the moment of the call.
    /// </summary>
    public class DisablableCombatTutorial : ICombatTutorial
    {
        private readonly ICombatTutorial tutorial;
        /// <summary>
        /// Read on every hook, so turning the setting off mid-fight skips the later end or cancel
        /// call even after a start was forwarded.
        /// </summary>
        private bool Enabled => GlobalSettings.TutorialsEnabled;
        public DisablableCombatTutorial(ICombatTutorial tutorial)
        {
            this.tutorial = tutorial;
        }

        public void OnCombatStart(CombatManager combatManager)
        {
            if (tutorial == null || !Enabled)
            {
                return;
            }
            tutorial.OnCombatStart(combatManager);
        }

        public void OnCombatEnd()
        {
            if (tutorial == null || !Enabled)
            {
                return;
            }
            tutorial.OnCombatEnd();
        }

        public void OnCombatCanceled()
        {
            if (tutorial == null || !Enabled)
            {
                return;
            }
            tutorial.OnCombatCanceled();
        }
    }
}
