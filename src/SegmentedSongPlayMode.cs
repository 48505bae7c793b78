/*
 * Enumerates segmented song play modes: default or forced order.
 */
using UnityEngine;

public enum SegmentedSongPlayMode
{
    Default,
    ForceOrdered,
}
