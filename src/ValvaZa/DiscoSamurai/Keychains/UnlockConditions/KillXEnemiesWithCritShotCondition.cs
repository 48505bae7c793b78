/*
 * Keychain unlock condition that is met when crit shots killed at least requiredKills enemies in
 * the level.
 */
using System;
using UnityEngine;
using UnityEngine.Localization;
using UnityEngine.Localization.SmartFormat.PersistentVariables;

namespace ValvaZa.DiscoSamurai.Keychains.UnlockConditions
{
    [Serializable]
    public class KillXEnemiesWithCritShotCondition : EvaluateLevelStatsCondition
    {
        [SerializeField]
        private int requiredKills;

        protected override bool ConditionMet(LevelStats levelStats) =>
            levelStats.EnemiesKilledWithCritShot.Value >= requiredKills;

        public override LocalizedString GetLocalizedString()
        {
            var str = new LocalizedString(CommonData.KillXEnemiesWithCritShotLString.TableReference, CommonData.KillXEnemiesWithCritShotLString.TableEntryReference);
            str.Add("Count", new IntVariable { Value = requiredKills });
            return str;
        }
    }
}
