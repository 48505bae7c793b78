/// <summary>
/// Keeps tweens that run on unscaled time in step with a TimeContext's pause.
/// </summary>
public static class TimeContextUtils
{
    /// <summary>
    /// Pauses the tracker's tweens while the context is paused and plays them otherwise; called
    /// whenever the pause state changes.
    /// </summary>
    public static void UpdateTweenTracker(TimeContext timeContext, TweenTracker tweenTracker)
    {
        if (timeContext.Paused)
        {
            tweenTracker.PauseTrackedTweens();
        }
        else
        {
            tweenTracker.PlayTrackedTweens();
        }
    }
}
