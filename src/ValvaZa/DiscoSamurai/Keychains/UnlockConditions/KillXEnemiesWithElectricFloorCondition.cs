/*
 * Keychain unlock condition that is met when the electric floor killed at least enemiesToKill
 * enemies in the level, with a default of 3.
 */
using System;
using UnityEngine;
using UnityEngine.Localization;
using UnityEngine.Localization.SmartFormat.PersistentVariables;

namespace ValvaZa.DiscoSamurai.Keychains.UnlockConditions
{
    [Serializable]
    public class KillXEnemiesWithElectricFloorCondition : EvaluateLevelStatsCondition
    {
        [SerializeField]
        private int enemiesToKill = 3;

        protected override bool ConditionMet(LevelStats levelStats) => levelStats.EnemiesKilledByElectricFloor.Value >= enemiesToKill;

        public override LocalizedString GetLocalizedString()
        {
            // A new string on the shared table entry carries the Count variable, so the common
            // asset's string is left unmodified.
            var str = new LocalizedString(CommonData.KillXEnemiesWithElectricFloorLString.TableReference, CommonData.KillXEnemiesWithElectricFloorLString.TableEntryReference);
            str.Add("Count", new IntVariable { Value = enemiesToKill });
            return str;
        }
    }
}
