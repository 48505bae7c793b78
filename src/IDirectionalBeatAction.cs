/*
 * Declares a directional action that also receives whether it was performed on the beat.
 */
using UnityEngine;

public interface IDirectionalBeatAction
{
    void Perform(Vector2 topDownDirection, bool onBeat);
}
