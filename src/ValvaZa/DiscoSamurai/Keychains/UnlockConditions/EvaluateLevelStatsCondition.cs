/*
 * Base for keychain unlock conditions judged from a level's stats. Register stores the keychain
 * and level, loads the shared common data from Resources, and gives ConditionMet to the challenge
 * handler for that level and keychain. CommonData, which subclasses use for their descriptions,
 * stays null until Register has run.
 */
using UnityEngine;
using UnityEngine.Localization;

namespace ValvaZa.DiscoSamurai.Keychains.UnlockConditions
{
    public abstract class EvaluateLevelStatsCondition
    {
        private Keychain keychain;

        private Level targetLevel;

        private KeychainUnlockConditionsCommonData commonData;

        protected KeychainUnlockConditionsCommonData CommonData => commonData;

        public void Register(Keychain keychain, Level targetLevel, IChallengeHandler challengeHandler)
        {
            this.keychain = keychain;
            this.targetLevel = targetLevel;
            commonData = Resources.Load<KeychainUnlockConditionsCommonData>("KeychainUnlockConditionsCommonData");
            challengeHandler.RegisterChallenge(targetLevel, keychain, ConditionMet);
        }

        protected abstract bool ConditionMet(LevelStats levelStats);

        public abstract LocalizedString GetLocalizedString();
    }
}
