/*
 * Clash participant: joins as attacker or not, reports release data through a callback, and can
 * lose.
 */
using System;

using UnityEngine;

public interface IClashable
{
    bool InProgress { get; }

    GameObject GameObject { get; }

    void InitiateClash(ClashEvent clashEvent, bool attacker, Action<ClashReleaseData> onClashReleased);

    void ReleaseClash(bool onBeat);

    void PerformClashLost();
}
