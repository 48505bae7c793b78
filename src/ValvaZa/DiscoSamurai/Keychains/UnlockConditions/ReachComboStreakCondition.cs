/*
 * Keychain unlock condition that is met when the level's highest combo streak reaches
 * requiredStreak, which defaults to 15.
 */
using System;
using UnityEngine;
using UnityEngine.Localization;
using UnityEngine.Localization.SmartFormat.PersistentVariables;

namespace ValvaZa.DiscoSamurai.Keychains.UnlockConditions
{
    [Serializable]
    public class ReachComboStreakCondition : EvaluateLevelStatsCondition
    {
        [SerializeField]
        private int requiredStreak = 15;

        protected override bool ConditionMet(LevelStats levelStats) => levelStats.HighestComboStreak.Value >= requiredStreak;

        public override LocalizedString GetLocalizedString()
        {
            // A new string on the shared table entry carries the Count variable, so the common
            // asset's string is left unmodified.
            var str = new LocalizedString(CommonData.ReachComboStreakLString.TableReference, CommonData.ReachComboStreakLString.TableEntryReference);
            str.Add("Count", new IntVariable { Value = requiredStreak });
            return str;
        }
    }
}
