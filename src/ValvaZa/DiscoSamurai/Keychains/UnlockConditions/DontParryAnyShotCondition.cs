/*
 * Keychain unlock condition that is met only when the player parried no ranged attacks in the
 * level. Its description is the shared localized string as is.
 */
using System;
using UnityEngine.Localization;

namespace ValvaZa.DiscoSamurai.Keychains.UnlockConditions
{
    [Serializable]
    public class DontParryAnyShotCondition : EvaluateLevelStatsCondition
    {
        protected override bool ConditionMet(LevelStats levelStats) => levelStats.PlayerParriedRangedAttacks.Value == 0;

        public override LocalizedString GetLocalizedString() => CommonData.DontParryAnyShotsLString;
    }
}
