/*
 * Declares a timeline player action that plays with a finish callback and can be cancelled.
 */
using System;

public interface ITimelinePlayerAction
{
    void Play(Action onFinished);
    void Cancel();
}
