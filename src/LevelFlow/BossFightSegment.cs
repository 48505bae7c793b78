/*
 * Runs a boss fight as one level-flow step by creating a BossFight from the combat manager's
 * prefab and driving it. The instance is created lazily by whichever of PrespawnBoss, SpawnBoss or
 * StartSegment runs first, then reused, so a boss can be prespawned or spawned before the fight
 * itself starts. Configure must run first, because each of these reads the stored context.
 * Configure also hooks timeline cancellation to cancel any live fight.
 */
using System;
using UnityEngine;
using UnityEngine.Serialization;

namespace LevelFlow
{
    [Serializable]
    public class BossFightSegment : ILevelFlowSegment
    {
        /// <summary>
        /// Serialized boss fight settings passed to BossFight.Configure; Validate skips them when
        /// unassigned.
        /// </summary>
        [SerializeField] private BossFightConfig config = default;

        LevelFlowContext levelFlowContext;
        BossFight bossFightInstance;

        CombatManager CombatManager => Singleton<GameplayManager>.GetInstance().CombatManager;

        public void Configure(LevelFlowContext levelFlowContext, ITimelinePlaythroughObserver timelinePlaythroughObserver)
        {
            this.levelFlowContext = levelFlowContext;
            // The listener checks for an instance only when it runs, so a timeline cancelled
            // before any spawn does nothing here.
            timelinePlaythroughObserver.AddTimelineCanceledListener(() =>
            {
                if (bossFightInstance != null)
                {
                    bossFightInstance.Cancel();
                }
            });
        }

        public void PrespawnBoss()
        {
            if (bossFightInstance == null)
            {
                // The new instance is parented under the combat manager's transform and configured
                // once, right after creation.
                bossFightInstance = UnityEngine.Object.Instantiate(CombatManager.BossFightPrefab, CombatManager.transform);
                bossFightInstance.Configure(CombatManager, GameManager.Instance.RhythmContext, levelFlowContext.Level, levelFlowContext.LevelInstance, config);
            }
            bossFightInstance.PrespawnBoss();
        }

        public void SpawnBoss()
        {
            if (bossFightInstance == null)
            {
                bossFightInstance = UnityEngine.Object.Instantiate(CombatManager.BossFightPrefab, CombatManager.transform);
                bossFightInstance.Configure(CombatManager, GameManager.Instance.RhythmContext, levelFlowContext.Level, levelFlowContext.LevelInstance, config);
            }
            bossFightInstance.SpawnBoss(false);
        }

        public void StartSegment(SegmentPlayContext segmentPlayContext, Action onFinished)
        {
            if (bossFightInstance == null)
            {
                bossFightInstance = UnityEngine.Object.Instantiate(levelFlowContext.CombatManager.BossFightPrefab, levelFlowContext.CombatManager.transform);
                bossFightInstance.Configure(levelFlowContext.CombatManager, GameManager.Instance.RhythmContext, levelFlowContext.Level, levelFlowContext.LevelInstance, config);
            }
            bossFightInstance.StartBossFight(levelFlowContext.CommonScenarioUtility, onFinished);
        }

        public void Cancel()
        {
            // The fight logic is cancelled before its object goes. Deactivating first hides the
            // object at once, because Unity's Destroy takes effect only at the end of the frame.
            bossFightInstance.Cancel();
            bossFightInstance.gameObject.SetActive(false);
            UnityEngine.Object.Destroy(bossFightInstance.gameObject);
        }

        public void Validate()
        {
            if (config != null)
            {
                config.Validate();
            }
        }
    }
}
