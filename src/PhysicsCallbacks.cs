using System;
using UnityEngine;

/// <summary>
/// Isn't attached to a Monobehaviour, which is required to receive collision callbacks in unity.
/// To work as intended, this component but be attached to the same GameObject as its associated Collider.
/// Then this component forwards the callback to any interested class in C# code.
/// </summary>
public class PhysicsCallbacks : MonoBehaviour
{
    /// <summary>
    /// Each event holds at most one delegate chain and may be null; assigning with = replaces
    /// earlier subscribers, so listeners should use +=.
    /// </summary>
    public Action<Collider> OnTriggerEnterEvent { get; set; }
    public Action<Collider> OnTriggerExitEvent { get; set; }
    public Action<Collision> OnCollisionEnterEvent { get; set; }
    public Action<Collision> OnCollisionStayEvent { get; set; }

    /// <summary>
    /// Unity only calls these when this component sits on the same GameObject as the Collider, or
    /// on a Rigidbody parent of it.
    /// </summary>
    private void OnTriggerEnter(Collider other)
    {
        OnTriggerEnterEvent?.Invoke(other);
    }

    private void OnTriggerExit(Collider other)
    {
        OnTriggerExitEvent?.Invoke(other);
    }

    private void OnCollisionEnter(Collision collision)
    {
        OnCollisionEnterEvent?.Invoke(collision);
    }

    private void OnCollisionStay(Collision collision)
    {
        OnCollisionStayEvent?.Invoke(collision);
    }
}
