using UnityEngine;

/// <summary>
/// Waits in a coroutine until the given number of seconds has passed on a TimeContext, so the
/// wait stretches by however long the context is paused.
/// </summary>
public class WaitForSecondsInTimeContext : CustomYieldInstruction
{
    private readonly TimeContext timeContext;
    private readonly double endTime;

    public WaitForSecondsInTimeContext(float seconds, TimeContext timeContext)
    {
        this.timeContext = timeContext;
        endTime = timeContext.TimeAtFrameStart + seconds;
    }

    public override bool keepWaiting => timeContext.TimeAtFrameStart < endTime;
}
