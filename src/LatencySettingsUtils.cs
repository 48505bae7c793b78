/// <summary>
/// Extension methods that read and write a LatencySettings asset in terms of input correction and
/// visual offset relative to audio. UpdateData reverses the two static conversions, so a value
/// written through it reads back unchanged through the getters.
/// </summary>
public static class LatencySettingsUtils
{
    public static float GetInputCorrection(this LatencySettings latencySettings)
    {
        return LatencySettings.GetInputCorrection(latencySettings.TimedEventsOffset);
    }
    
    public static float GetVisualOffsetRelativeToAudio(this LatencySettings latencySettings)
    {
        return LatencySettings.GetVisualOffsetRelativeToAudio(
            latencySettings.VisualOffsetRelativeToTimedEvents,
            latencySettings.TimedEventsOffset
        );
    }
    
    public static void UpdateData(
        this LatencySettings latencySettings, float inputCorrection, float visualOffsetRelativeToAudio
    ) {
        // Example: a correction of -0.05 and an audio-relative visual offset of 0.07 store an
        // offset of 0.05 and a visual offset of 0.02. Reading them back gives -0.05 and 0.02 +
        // 0.05 = 0.07.
        latencySettings.TimedEventsOffset = -inputCorrection;
        latencySettings.VisualOffsetRelativeToTimedEvents = visualOffsetRelativeToAudio + inputCorrection;
    }
}
