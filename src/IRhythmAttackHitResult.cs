/*
 * Declares a callback receiving the targets hit by a rhythm attack together with its timed event.
 */
using System.Collections.Generic;

public interface IRhythmAttackHitResult
{
    void OnHitResult(IReadOnlyList<TargetHit> hitTargets, TimedEvent timedEvent);
}
