/*
 * Declares an objective that can be started and cancelled, and that reports completion and raises
 * a completed event.
 */
using System;

public interface IObjectiveBehaviour
{
    bool Completed { get; }
    event Action OnCompleted;
    void Cancel();
    void Start();
}
