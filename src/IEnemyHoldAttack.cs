/*
 * Declares a hold attack played out over four beat calls, with clash and hit outcomes reported
 * through out parameters, plus progress flags, an interrupt event and cancellation.
 */
using System;
using UnityEngine;
using MibeNo.MovementSystems;

public interface IEnemyHoldAttack
{
    GameObject User { get; }
    bool InProgress { get; }
    bool MainPartInProgress { get; }
    bool ClashEngaged { get; }

    event Action<TimedEvent> OnInterruptOnEvent;

    void FirstBeat(TimedEvent timedEvent);
    /// <summary>
    /// Outputs whether a clash began and whether a hit landed for this beat.
    /// </summary>
    void SecondBeat(TimeWindowManager.PlayerResponse playerResponse, Player player, TimedEvent timedEvent, out bool clashEngaged, out bool successfulHitPerformed);
    void ThirdBeat(TimedEvent timedEvent, bool opponentClashRelease, bool targetDisconnected, out bool clashSuccessfulResponse, out bool successfulHitPerformed);
    void FourthBeat();
    void ShowIncomingAttackWarning(TimedEvent attackLandEvent);
    void Cancel();
}
