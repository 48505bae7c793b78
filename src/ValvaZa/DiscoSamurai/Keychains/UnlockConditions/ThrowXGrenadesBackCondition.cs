/*
 * Keychain unlock condition that is met when at least grenadesToThrowBack grenades were thrown
 * back in the level, with a default of 2.
 */
using System;
using UnityEngine;
using UnityEngine.Localization;
using UnityEngine.Localization.SmartFormat.PersistentVariables;

namespace ValvaZa.DiscoSamurai.Keychains.UnlockConditions
{
    [Serializable]
    public class ThrowXGrenadesBackCondition : EvaluateLevelStatsCondition
    {
        [SerializeField]
        private int grenadesToThrowBack = 2;

        protected override bool ConditionMet(LevelStats levelStats) => levelStats.GrenadesThrownBack.Value >= grenadesToThrowBack;

        public override LocalizedString GetLocalizedString()
        {
            // A new string on the shared table entry carries the Count variable, so the common
            // asset's string is left unmodified.
            var str = new LocalizedString(CommonData.ThrowXGrenadesBackLString.TableReference, CommonData.ThrowXGrenadesBackLString.TableEntryReference);
            str.Add("Count", new IntVariable { Value = grenadesToThrowBack });
            return str;
        }
    }
}
