/*
 * Keychain unlock condition that is met when gongs stunned at least enemiesToStun enemies in the
 * level, with a default of 4.
 */
using System;
using UnityEngine;
using UnityEngine.Localization;
using UnityEngine.Localization.SmartFormat.PersistentVariables;

namespace ValvaZa.DiscoSamurai.Keychains.UnlockConditions
{
    [Serializable]
    public class StunXEnemiesWithGongCondition : EvaluateLevelStatsCondition
    {
        [SerializeField]
        private int enemiesToStun = 4;

        protected override bool ConditionMet(LevelStats levelStats) => levelStats.EnemiesStunnedWithGong.Value >= enemiesToStun;

        public override LocalizedString GetLocalizedString()
        {
            // A new string on the shared table entry carries the Count variable, so the common
            // asset's string is left unmodified.
            var str = new LocalizedString(CommonData.StunXEnemiesUsingGongsLString.TableReference, CommonData.StunXEnemiesUsingGongsLString.TableEntryReference);
            str.Add("Count", new IntVariable { Value = enemiesToStun });
            return str;
        }
    }
}
