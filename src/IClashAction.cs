/*
 * Timed clash, started with a bool callback and released with beat timing.
 */
using System;

using MibeNo.CharacterActionsSystem;

public interface IClashAction : ITimedAction
{
    void StartClash(Action<bool> onFinished);

    void ReleaseClash(bool onBeat);
}
