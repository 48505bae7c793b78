/*
 * Picks one unlock condition for a keychain from a set of serialized candidates, each of a
 * different condition class, using the serialized unlockConditionType as the selector.
 * GameStartRegisterUnlockCondition records the target level and forwards the keychain, level and
 * challenge handler to the selected condition's Register. GetLocalizedString returns that same
 * condition's text. This class never reads the other condition fields. Both switches map each enum
 * value to its field explicitly, so a new condition type needs a field plus a case in each switch.
 */
using System;
using UnityEngine;
using UnityEngine.Localization;

namespace ValvaZa.DiscoSamurai.Keychains.UnlockConditions
{
    /// <summary>
    /// Serializable because this is a plain class: the selector and every condition field are
    /// edited inline wherever a container is embedded.
    /// </summary>
    [Serializable]
    public class KeychainUnlockConditionContainer 
    {
        /// <summary>
        /// Decides which single condition field is used; it is the key for both switches below.
        /// </summary>
        [SerializeField] private KeychainUnlockConditionType unlockConditionType;

        /// <summary>
        /// One slot per condition kind; only the slot matching unlockConditionType is registered or
        /// asked for its text.
        /// </summary>
        [SerializeField] private KillXEnemiesWithCritShotCondition killXEnemiesWithCritShotCondition;
        [SerializeField] private DontParryAnyShotCondition dontParryAnyShotCondition;
        [SerializeField] private KillAllRangedEnemiesUsingPistolCondition killAllRangedEnemiesUsingPistolCondition;
        [SerializeField] private KickXEnemiesOntoTrafficCondition kickXEnemiesOntoTrafficCondition;
        [SerializeField] private BlockMultipleAttacksAtOnceXTimesCondition blockMultipleAttacksAtOnceXTimesCondition;
        [SerializeField] private DontUseAnyPowerCondition dontUseAnyPowerCondition;
        [SerializeField] private DontGetHitCondition dontGetHitCondition;
        [SerializeField] private StunXEnemiesWithGongCondition stunXEnemiesUsingGongsCondition;
        [SerializeField] private KillXEnemiesUsingGrenadesCondition killXEnemiesUsingGrenadesCondition;
        [SerializeField] private ThrowXGrenadesBackCondition throwXGrenadesBackCondition;
        [SerializeField] private ReachComboStreakCondition reachComboStreakCondition;
        [SerializeField] private KillXEnemiesWithKickHazardsCondition killXEnemiesWithKickHazardsCondition;
        [SerializeField] private WinOptionalFightCondition winOptionalFightCondition;
        [SerializeField] private KillXEnemiesWithElectricFloorCondition killXEnemiesWithElectricFloorCondition;
        
        /// <summary>
        /// The level passed at registration; it keeps its default value until
        /// GameStartRegisterUnlockCondition has run.
        /// </summary>
        public Level TargetLevel { get; private set; }

        /// <summary>
        /// Call at game start so the chosen condition can hook into the challenge handler for the
        /// given level; each call runs only the selected condition's Register.
        /// </summary>
        public void GameStartRegisterUnlockCondition(Keychain keychain, Level targetLevel, IChallengeHandler challengeHandler)
        {
            // Stored before the switch, so TargetLevel is updated even when the type matches no
            // case.
            TargetLevel = targetLevel;
            // There is no default branch, so an unmatched type registers nothing, while
            // GetLocalizedString throws for the same value. Pairings follow this switch rather
            // than matching names, e.g. ParryMultipleAttacksAtOnceXTimes uses
            // blockMultipleAttacksAtOnceXTimesCondition and DontParryAnyShoot uses
            // dontParryAnyShotCondition.
            switch (unlockConditionType)
            {
                case KeychainUnlockConditionType.KillXEnemiesWithCritShots:
                    killXEnemiesWithCritShotCondition.Register(keychain, targetLevel, challengeHandler);
                    break;
                case KeychainUnlockConditionType.DontParryAnyShoot: 
                    dontParryAnyShotCondition.Register(keychain, targetLevel, challengeHandler); 
                    break;
                case KeychainUnlockConditionType.KillAllRangedEnemiesUsingPistol:
                    killAllRangedEnemiesUsingPistolCondition.Register(keychain, targetLevel, challengeHandler);
                    break;
                case KeychainUnlockConditionType.KickXEnemiesIntoTraffic: 
                    kickXEnemiesOntoTrafficCondition.Register(keychain, targetLevel, challengeHandler);
                    break;
                case KeychainUnlockConditionType.ParryMultipleAttacksAtOnceXTimes:
                    blockMultipleAttacksAtOnceXTimesCondition.Register(keychain, targetLevel, challengeHandler);
                    break;
                case KeychainUnlockConditionType.DontUseAnyPower:
                    dontUseAnyPowerCondition.Register(keychain, targetLevel, challengeHandler);
                    break;
                case KeychainUnlockConditionType.DontGetHit: 
                    dontGetHitCondition.Register(keychain, targetLevel, challengeHandler);
                    break;
                case KeychainUnlockConditionType.StunXEnemiesUsingGongs:
                    stunXEnemiesUsingGongsCondition.Register(keychain, targetLevel, challengeHandler);
                    break;
                case KeychainUnlockConditionType.KillXEnemiesUsingGrenades:
                    killXEnemiesUsingGrenadesCondition.Register(keychain, targetLevel, challengeHandler);
                    break;
                case KeychainUnlockConditionType.ThrowXGrenadesBack:
                    throwXGrenadesBackCondition.Register(keychain, targetLevel, challengeHandler);
                    break;
                case KeychainUnlockConditionType.ReachComboStreak:
                    reachComboStreakCondition.Register(keychain, targetLevel, challengeHandler);
                    break;
                case KeychainUnlockConditionType.KillXEnemiesWithKickHazards:
                    killXEnemiesWithKickHazardsCondition.Register(keychain, targetLevel, challengeHandler);
                    break;
                case KeychainUnlockConditionType.WinOptionalFight:
                    winOptionalFightCondition.Register(keychain, targetLevel, challengeHandler);
                    break;
                case KeychainUnlockConditionType.KillXEnemiesWithElectricFloor:
                    killXEnemiesWithElectricFloorCondition.Register(keychain, targetLevel, challengeHandler);
                    break;
            }
        }

        /// <summary>
        /// Returns the description text built by the selected condition itself.
        /// </summary>
        public LocalizedString GetLocalizedString()
        {
            // The discard arm throws NotImplementedException, so a type value with no arm here
            // fails when its text is requested.
            return unlockConditionType switch
            {
                KeychainUnlockConditionType.KillXEnemiesWithCritShots => killXEnemiesWithCritShotCondition.GetLocalizedString(),
                KeychainUnlockConditionType.DontParryAnyShoot => dontParryAnyShotCondition.GetLocalizedString(),
                KeychainUnlockConditionType.KillAllRangedEnemiesUsingPistol => killAllRangedEnemiesUsingPistolCondition.GetLocalizedString(),
                KeychainUnlockConditionType.KickXEnemiesIntoTraffic => kickXEnemiesOntoTrafficCondition.GetLocalizedString(),
                KeychainUnlockConditionType.ParryMultipleAttacksAtOnceXTimes => blockMultipleAttacksAtOnceXTimesCondition.GetLocalizedString(),
                KeychainUnlockConditionType.DontUseAnyPower => dontUseAnyPowerCondition.GetLocalizedString(),
                KeychainUnlockConditionType.DontGetHit => dontGetHitCondition.GetLocalizedString(),
                KeychainUnlockConditionType.StunXEnemiesUsingGongs => stunXEnemiesUsingGongsCondition.GetLocalizedString(),
                KeychainUnlockConditionType.KillXEnemiesUsingGrenades => killXEnemiesUsingGrenadesCondition.GetLocalizedString(),
                KeychainUnlockConditionType.ThrowXGrenadesBack => throwXGrenadesBackCondition.GetLocalizedString(),
                KeychainUnlockConditionType.ReachComboStreak => reachComboStreakCondition.GetLocalizedString(),
                KeychainUnlockConditionType.KillXEnemiesWithKickHazards => killXEnemiesWithKickHazardsCondition.GetLocalizedString(),
                KeychainUnlockConditionType.WinOptionalFight => winOptionalFightCondition.GetLocalizedString(),
                KeychainUnlockConditionType.KillXEnemiesWithElectricFloor => killXEnemiesWithElectricFloorCondition.GetLocalizedString(),
                _ => throw new NotImplementedException()
            };
        }
    }
}
