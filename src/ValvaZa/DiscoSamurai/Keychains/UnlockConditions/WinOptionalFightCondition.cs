/*
 * Keychain unlock condition that is met when the level stats flag a won optional fight. Its
 * description is a fresh LocalizedString on the shared table entry with no variables.
 */
using System;
using UnityEngine.Localization;

namespace ValvaZa.DiscoSamurai.Keychains.UnlockConditions
{
    [Serializable]
    public class WinOptionalFightCondition : EvaluateLevelStatsCondition
    {
        protected override bool ConditionMet(LevelStats levelStats) => levelStats.WonOptionalFight.Value;

        public override LocalizedString GetLocalizedString() =>
            new LocalizedString(CommonData.WinOptionalFightLString.TableReference, CommonData.WinOptionalFightLString.TableEntryReference);
    }
}
