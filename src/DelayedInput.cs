using System.Collections.Generic;
using MibeNo.Debugging;
using UnityEngine;
using UnityEngine.InputSystem;

/// <summary>
/// Allows to delay input execution, i.e. create an artificial input delay.
/// </summary>
public class DelayedInput
{
    public float Delay { get; }

    private readonly InputAction inputAction;

    private List<float> executionTimes = new List<float>();

    /// <summary>
    /// The delay is in seconds of real time, unaffected by time scale.
    /// </summary>
    public DelayedInput(InputAction inputAction, float delay)
    {
        this.inputAction = inputAction;
        Delay = delay;
    }

    /// <summary>
    /// Returns whether the delayed input was performed this frame, i.e. if its preceding unperturbed version was performed <see cref="Delay"/> seconds ago.
    /// </summary>
    public bool WasPerformedThisFrame()
    {
        // Only works with debug enabled; otherwise queued presses remain in the list.
        if (!DebugSettings.DebugEnabled())
        {
            return false;
        }

        // Fires at most once per call even if several queued presses are due, and removes all of
        // them.
        return executionTimes.RemoveAll(x => Time.realtimeSinceStartup >= x) > 0;
    }

    /// <summary>
    /// Must be called every frame.
    /// </summary>
    public void Update()
    {
        if (inputAction.WasPerformedThisFrame())
        {
            executionTimes.Add(Time.realtimeSinceStartup + Delay);
        }
    }
}
