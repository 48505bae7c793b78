/*
 * Enumerates the kinds of keychain unlock conditions, several of which count a number X of events.
 */
using UnityEngine;

namespace ValvaZa.DiscoSamurai.Keychains.UnlockConditions
{
    /// <summary>
    /// Members take the implicit values 0 to 13 in order, so inserting or reordering one changes
    /// the stored numbers of serialized fields.
    /// </summary>
    public enum KeychainUnlockConditionType
    {
        KillXEnemiesWithCritShots,
        DontParryAnyShoot,
        KillAllRangedEnemiesUsingPistol,
        KickXEnemiesIntoTraffic,
        ParryMultipleAttacksAtOnceXTimes,
        DontUseAnyPower,
        DontGetHit,
        StunXEnemiesUsingGongs,
        KillXEnemiesUsingGrenades,
        ThrowXGrenadesBack,
        ReachComboStreak,
        KillXEnemiesWithKickHazards,
        WinOptionalFight,
        KillXEnemiesWithElectricFloor
    }
}
