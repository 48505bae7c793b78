using System;
using UnityEngine;

/// <summary>
/// Sits on a character model beside its Animator. The model's animation clips call these methods
/// at their keyframes, and each passes the moment on as an event to whoever listens.
/// </summary>
public class CharacterAnimationEvents : MonoBehaviour
{
    public event Action onPistolFired;
    public event Action onRifleFired;
    public event Action onAttackStarted;
    public event Action onAttackFinished;

    /// <summary>
    /// Animation event: the pistol fires in this frame of the clip.
    /// </summary>
    public void PistolFired()
    {
        onPistolFired?.Invoke();
    }

    /// <summary>
    /// Animation event: the rifle fires in this frame of the clip.
    /// </summary>
    public void RifleFired()
    {
        onRifleFired?.Invoke();
    }

    /// <summary>
    /// Animation event: the swing of an attack clip begins.
    /// </summary>
    public void AttackStarted()
    {
        onAttackStarted?.Invoke();
    }

    /// <summary>
    /// Animation event: the swing of an attack clip is over.
    /// </summary>
    public void AttackFinished()
    {
        onAttackFinished?.Invoke();
    }
}
