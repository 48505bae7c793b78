/*
 * Keychain unlock condition that is met when grenades killed at least enemiesToKill enemies in the
 * level, with a default of 4.
 */
using System;
using UnityEngine;
using UnityEngine.Localization;
using UnityEngine.Localization.SmartFormat.PersistentVariables;

namespace ValvaZa.DiscoSamurai.Keychains.UnlockConditions
{
    [Serializable]
    public class KillXEnemiesUsingGrenadesCondition : EvaluateLevelStatsCondition
    {
        [SerializeField]
        private int enemiesToKill = 4;

        protected override bool ConditionMet(LevelStats levelStats) => levelStats.EnemiesKilledWithGrenades.Value >= enemiesToKill;

        public override LocalizedString GetLocalizedString()
        {
            // A new string on the shared table entry carries the Count variable, so the common
            // asset's string is left unmodified.
            var str = new LocalizedString(CommonData.KillXEnemiesUsingGrenadesLString.TableReference, CommonData.KillXEnemiesUsingGrenadesLString.TableEntryReference);
            str.Add("Count", new IntVariable { Value = enemiesToKill });
            return str;
        }
    }
}
