/*
 * Unlocks a keychain the first time a chosen level is completed. Register resolves levelID against
 * the level list and logs an error when the ID is empty or matches no level. It then subscribes to
 * the game manager's level-completed event and notifies the keychain when the target level is
 * completed for the first time. GetLocalizedString names the level by its chapter and its 1-based
 * position.
 */
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.Localization;

namespace ValvaZa.DiscoSamurai.Keychains.UnlockConditions
{
    [Serializable]
    public class OnLevelFinishedCondition
    {
        [SerializeField]
        private string levelID;

        private Level targetLevel;

        private KeychainUnlockConditionsCommonData commonData;

        public void Register(Keychain keychain, LevelsManager levelsManager, LevelsPlayer levelsPlayer)
        {
            commonData = Resources.Load<KeychainUnlockConditionsCommonData>("KeychainUnlockConditionsCommonData");
            targetLevel = levelsManager.Levels.FirstOrDefault(x => x.ID == levelID);
            // The lookup runs before this check, so an empty ID simply leaves targetLevel
            // unresolved. Registration and the subscription still go ahead after either error.
            if (string.IsNullOrEmpty(levelID))
            {
                Debug.LogError($"Level ID can't be empty  - Keychain {keychain.name} unlock condition", keychain);
            }
            else if (targetLevel == null)
            {
                Debug.LogError($"Level with ID {levelID} doesn't exist - Keychain {keychain.name} unlock condition", keychain);
            }
            GameManager.Instance.OnLevelCompleted += levelCompleteResult =>
            {
                // Replaying an already completed level does not notify the keychain again, because
                // FirstTimeCompleted must also be true.
                if (levelCompleteResult.Level == targetLevel && levelCompleteResult.FirstTimeCompleted)
                {
                    keychain.NotifyUnlockConditionMet();
                }
            };
        }

        /// <summary>
        /// Needs Register to have run first, since it reads commonData and targetLevel.
        /// </summary>
        public LocalizedString GetLocalizedString()
        {
            var str = new LocalizedString(commonData.UnlockedOnLevelConditionLString.TableReference, commonData.UnlockedOnLevelConditionLString.TableEntryReference);
            str.Add("Chapter", new UnityEngine.Localization.SmartFormat.PersistentVariables.StringVariable { Value = $"<b><i>{targetLevel.Chapter.LocalizedName.GetLocalizedString()}</i></b>" });
            // The level number is the target's index within its chapter plus one, so the third
            // level of a chapter shows 3.
            str.Add("Level", new UnityEngine.Localization.SmartFormat.PersistentVariables.StringVariable { Value = $"<b><i>{targetLevel.Chapter.GetLevels().ToList().IndexOf(targetLevel) + 1}</i></b>" });
            return str;
        }
    }
}
