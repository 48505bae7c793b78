/*
 * Timed dash along a top-down direction, told whether it hit the beat.
 */
using MibeNo.CharacterActionsSystem;

public interface IBeatDash : ITimedAction
{
    void Perform(UnityEngine.Vector2 topDownDirection, bool onBeat, bool useClashDodgeAnimation = false);
}
