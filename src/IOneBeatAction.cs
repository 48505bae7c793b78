/*
 * Declares gameplay and visual preparation steps for an action, each keyed to a timed event.
 */
using UnityEngine;

public interface IOneBeatAction
{
    void Prepare(TimedEvent timedEvent);
    void VisualPrepare(TimedEvent timedEvent);
}
