/*
 * Enumerates music modes by combat level, and a separate three-step intensity scale.
 */
using UnityEngine;

public enum MusicMode
{
    Idle,
    LightCombat,
    IntensiveCombat,
}

public enum MusicIntensity
{
    Low,
    Medium,
    High,
}
