/*
 * ScriptableObject asset, created from the "SO/Keychains/UnlockConditionsCommonData" menu, that
 * holds one localized text for each kind of keychain unlock condition. The texts cover finishing a
 * level, kill and kick counts, gong stuns, grenade use and returns, combo streaks, optional
 * fights, and restrictions such as not parrying, not getting hit or not using power. Every text is
 * set in the inspector and read through a getter.
 */
using UnityEngine;
using UnityEngine.Localization;

[CreateAssetMenu(menuName = "SO/Keychains/UnlockConditionsCommonData")]
public class KeychainUnlockConditionsCommonData : ScriptableObject
{
    /// <summary>
    /// Each entry below pairs a private serialized field with a read-only property, so other code
    /// can read a string but can't replace it at runtime.
    /// </summary>
    [SerializeField] private LocalizedString unlockedOnLevelConditionLString;
    public LocalizedString UnlockedOnLevelConditionLString => unlockedOnLevelConditionLString;

    [SerializeField] private LocalizedString killXEnemiesWithCritShotLString;
    public LocalizedString KillXEnemiesWithCritShotLString => killXEnemiesWithCritShotLString;

    [SerializeField] private LocalizedString dontParryAnyShotsLString;
    public LocalizedString DontParryAnyShotsLString => dontParryAnyShotsLString;
    
    [SerializeField] private LocalizedString killAllRangedEnemiesUsingPistol;
    public LocalizedString KillAllRangedEnemiesUsingPistol => killAllRangedEnemiesUsingPistol;
    
    [SerializeField] private LocalizedString killXEnemiesWithKickHazardsLString;
    public LocalizedString KillXEnemiesWithKickHazardsLString => killXEnemiesWithKickHazardsLString;
    
    [SerializeField] private LocalizedString kickXEnemiesOntoTrafficLString;
    public LocalizedString KickXEnemiesOntoTrafficLString => kickXEnemiesOntoTrafficLString;

    [SerializeField] private LocalizedString blockMultipleAttacksAtOnceLString;
    public LocalizedString BlockMultipleAttacksAtOnceLString => blockMultipleAttacksAtOnceLString;
    
    [SerializeField] private LocalizedString dontUseAnyPowerLString;
    public LocalizedString DontUseAnyPowerLString => dontUseAnyPowerLString;

    [SerializeField] private LocalizedString dontGetHitLString;
    public LocalizedString DontGetHitLString => dontGetHitLString;

    [SerializeField] private LocalizedString stunXEnemiesUsingGongsLString;
    public LocalizedString StunXEnemiesUsingGongsLString => stunXEnemiesUsingGongsLString;
    
    [SerializeField] private LocalizedString killXEnemiesUsingGrenadesLString;
    public LocalizedString KillXEnemiesUsingGrenadesLString => killXEnemiesUsingGrenadesLString;

    [SerializeField] private LocalizedString throwXGrenadesBackLString;
    public LocalizedString ThrowXGrenadesBackLString => throwXGrenadesBackLString;

    [SerializeField] private LocalizedString reachComboStreakLString;
    public LocalizedString ReachComboStreakLString => reachComboStreakLString;
    
    [SerializeField] private LocalizedString winOptionalFightLString;
    public LocalizedString WinOptionalFightLString => winOptionalFightLString;
    
    [SerializeField] private LocalizedString killXEnemiesWithElectricFloorLString;
    public LocalizedString KillXEnemiesWithElectricFloorLString => killXEnemiesWithElectricFloorLString;
}
