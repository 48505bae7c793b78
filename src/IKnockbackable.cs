/*
 * Declares knockback by force or to a destination over a duration, with a progress flag and
 * toggle.
 */
using System;
using UnityEngine;

public interface IKnockbackable
{
    bool InProgress { get; }
    void Knockback(Vector3 force);
    void KnockbackToDestination(Vector3 destination, float duration, Action onFinished);
    void Toggle(bool on);
}
