/*
 * Asset that stores latency calibration as an offset for timed events and a visual offset measured
 * from those timed events. Two static helpers turn these stored values into an input correction
 * and a visual offset measured from audio.
 */
using UnityEngine;

[CreateAssetMenu(menuName = "SO/Latency settings")]
public class LatencySettings : ScriptableObject
{
    [field: SerializeField] public bool Calibrated { get; set; }
    [field: SerializeField] public float TimedEventsOffset { get; set; }
    [field: SerializeField] public float VisualOffsetRelativeToTimedEvents { get; set; }

    public static float GetInputCorrection(float timedEventsOffset)
    {
        // The input correction is the negated offset: an offset of 0.05 gives a correction of
        // -0.05.
        return -timedEventsOffset;
    }
    
    public static float GetVisualOffsetRelativeToAudio(float visualOffsetRelativeToTimedEvents, float timedEventsOffset)
    {
        // For example, a visual offset of 0.02 plus a timed-events offset of 0.05 gives 0.07
        // relative to audio.
        return visualOffsetRelativeToTimedEvents + timedEventsOffset;
    }
}
