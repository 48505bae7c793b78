/*
 * Keychain unlock condition that is met when LevelStats.AnyPowerUsed returns false. Its
 * description is the shared localized string with no variables.
 */
using System;
using UnityEngine.Localization;

namespace ValvaZa.DiscoSamurai.Keychains.UnlockConditions
{
    [Serializable]
    public class DontUseAnyPowerCondition : EvaluateLevelStatsCondition
    {
        protected override bool ConditionMet(LevelStats levelStats) => !levelStats.AnyPowerUsed();

        public override LocalizedString GetLocalizedString() => CommonData.DontUseAnyPowerLString;
    }
}
