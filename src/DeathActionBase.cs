/*
 * Abstract death action with two entry points, run-over by hit velocity and knockback with a
 * default sound, plus IsInProgress for ITimedAction.
 */
using MibeNo.Audio;
using MibeNo.CharacterActionsSystem;
using UnityEngine;

public abstract class DeathActionBase : CharacterActionBase, ITimedAction
{
    public abstract void PerformByRunOver(Vector2 hitVelocity);

    public abstract void Perform(Vector2 knockbackForce, SoundEffect defaultDeathSound);

    public abstract bool IsInProgress();
}
