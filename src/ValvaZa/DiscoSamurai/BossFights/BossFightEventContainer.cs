/*
 * Inspector data for one boss-fight event. eventType says which payload applies, while both
 * payload fields are serialized and exposed side by side. The private Show flags report whether
 * eventType matches each payload.
 */
using System;
using UnityEngine;

namespace ValvaZa.DiscoSamurai.BossFights
{
    [Serializable]
    public class BossFightEventContainer
    {
        [SerializeField]
        private BossFightEventType eventType;

        [SerializeField]
        private BossFightSummonEnemiesEvent bossFightSummonEnemiesEvent;

        [SerializeField]
        private BossFightGrenadesSpawnEvent bossFightGrenadesSpawnEvent;

        public BossFightEventType EventType => eventType;

        public BossFightSummonEnemiesEvent SummonEnemiesEvent => bossFightSummonEnemiesEvent;

        public BossFightGrenadesSpawnEvent SpawnGrenadesEvent => bossFightGrenadesSpawnEvent;

        private bool ShowSummonEnemiesEvent => eventType == BossFightEventType.SummonEnemies;

        private bool ShowSpawnGrenadesEvent => eventType == BossFightEventType.SpawnGrenades;
    }
}
