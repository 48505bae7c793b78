/*
 * Keychain unlock condition that is met when the level's count of multiple attacks parried at once
 * reaches requiredBlocks, which defaults to 1.
 */
using System;
using UnityEngine;
using UnityEngine.Localization;
using UnityEngine.Localization.SmartFormat.PersistentVariables;

namespace ValvaZa.DiscoSamurai.Keychains.UnlockConditions
{
    [Serializable]
    public class BlockMultipleAttacksAtOnceXTimesCondition : EvaluateLevelStatsCondition
    {
        [SerializeField]
        private int requiredBlocks = 1;

        protected override bool ConditionMet(LevelStats levelStats) => levelStats.MultipleAttacksParriedAtOnce.Value >= requiredBlocks;

        public override LocalizedString GetLocalizedString()
        {
            // Building a fresh string from the table and entry keeps the Count variable off the
            // shared asset's LocalizedString.
            var str = new LocalizedString(CommonData.BlockMultipleAttacksAtOnceLString.TableReference, CommonData.BlockMultipleAttacksAtOnceLString.TableEntryReference);
            str.Add("Count", new IntVariable { Value = requiredBlocks });
            return str;
        }
    }
}
