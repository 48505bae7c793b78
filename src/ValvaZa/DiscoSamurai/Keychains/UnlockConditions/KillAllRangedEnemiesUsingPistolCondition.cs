/*
 * Met when pistol kills of ranged enemies reach the number of ranged enemies spawned. A level that
 * spawns none passes with zero kills, since 0 >= 0.
 */
using System;
using UnityEngine.Localization;

namespace ValvaZa.DiscoSamurai.Keychains.UnlockConditions
{
    [Serializable]
    public class KillAllRangedEnemiesUsingPistolCondition : EvaluateLevelStatsCondition
    {
        protected override bool ConditionMet(LevelStats levelStats) => levelStats.RangedEnemiesKilledWithPistol.Value >= levelStats.SpawnedRangedEnemies.Value;

        public override LocalizedString GetLocalizedString() => CommonData.KillAllRangedEnemiesUsingPistol;
    }
}
