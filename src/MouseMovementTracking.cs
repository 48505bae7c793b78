/*
 * Each frame it reads the mouse delta and judges whether movement is fast enough to count, and
 * raises SignificantMouseMovement only on the frame that judgement turns true.
 */
using System;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.UI;

public class MouseMovementTracking : MonoBehaviour
{
    public event Action SignificantMouseMovement;

    private Vector2 mouseDelta = Vector2.zero;
    /// <summary>
    /// Refreshed on every unlocked frame, so it marks when locking began.
    /// </summary>
    private float cursorLastUnlockedTime = 0f;
    private bool significantMovementLastFrame = false;

    void Update()
    {
        if (Cursor.lockState == CursorLockMode.None)
        {
            cursorLastUnlockedTime = Time.unscaledTime;
        }

        // Use Mouse.delta which gives mouse movement regardless of lock state
        if (Mouse.current != null) {
            mouseDelta = Mouse.current.delta.value;
            bool significantMovementThisFrame = SignificantMovement();
            if (significantMovementThisFrame && !significantMovementLastFrame) {
                SignificantMouseMovement?.Invoke();
            }
            significantMovementLastFrame = significantMovementThisFrame;
        }
        else {
            // Clearing this lets the event fire again once a mouse reappears.
            significantMovementLastFrame = false;
        }
    }

    public bool SignificantMovement()
    {
        // Threshold is 500 per second, so at 60 fps the delta magnitude must reach about 8.3.
        return mouseDelta.magnitude >= 500f * Time.unscaledDeltaTime && !CursorRecentlyLocked();
    }

    private bool CursorRecentlyLocked()
    {
        bool isCursorLockedNow = Cursor.lockState != CursorLockMode.None;
        // Movement is ignored for 0.15 s after the cursor becomes locked.
        return ((Time.unscaledTime - cursorLastUnlockedTime) < 0.15f) && isCursorLockedNow;
    }
}
