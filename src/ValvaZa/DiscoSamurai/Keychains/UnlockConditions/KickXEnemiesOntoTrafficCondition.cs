/*
 * Keychain unlock condition that is met when kicks into traffic killed at least requiredKills
 * enemies in the level, with a default of 1.
 */
using System;
using UnityEngine;
using UnityEngine.Localization;
using UnityEngine.Localization.SmartFormat.PersistentVariables;

namespace ValvaZa.DiscoSamurai.Keychains.UnlockConditions
{
    [Serializable]
    public class KickXEnemiesOntoTrafficCondition : EvaluateLevelStatsCondition
    {
        [SerializeField]
        private int requiredKills = 1;

        protected override bool ConditionMet(LevelStats levelStats) => levelStats.EnemiesKilledByKickIntoTraffic.Value >= requiredKills;

        public override LocalizedString GetLocalizedString()
        {
            // A new string on the shared table entry carries the Count variable, so the common
            // asset's string is left unmodified.
            var str = new LocalizedString(CommonData.KickXEnemiesOntoTrafficLString.TableReference, CommonData.KickXEnemiesOntoTrafficLString.TableEntryReference);
            str.Add("Count", new IntVariable { Value = requiredKills });
            return str;
        }
    }
}
