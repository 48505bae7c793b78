/*
 * Holds a flag for whether an unstoppable movement is in effect; registering sets it and notifies
 * the callback, unregistering clears it without notifying.
 */
using System;
using UnityEngine;

public class PhysicsState : MonoBehaviour
{
    public bool UnstoppableMovementActive { get; private set; } = false;
    public Action OnUnstoppableMovementRegistered { get; set; }
    
    public void RegisterUnstoppableMovement()
    {
        UnstoppableMovementActive = true;
        OnUnstoppableMovementRegistered?.Invoke();
    }

    public void UnRegisterUnstoppableMovement() => UnstoppableMovementActive = false;
}
