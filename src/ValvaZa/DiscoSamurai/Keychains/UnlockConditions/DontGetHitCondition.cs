/*
 * Keychain unlock condition that is met only when the level recorded zero hits received. Its
 * description is the shared localized string unchanged.
 */
using System;
using UnityEngine.Localization;

namespace ValvaZa.DiscoSamurai.Keychains.UnlockConditions
{
    [Serializable]
    public class DontGetHitCondition : EvaluateLevelStatsCondition
    {
        protected override bool ConditionMet(LevelStats levelStats) => levelStats.HitsReceived.Value == 0;

        public override LocalizedString GetLocalizedString() => CommonData.DontGetHitLString;
    }
}
