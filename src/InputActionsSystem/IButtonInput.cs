/*
 * Declares a button input exposing held state, per-frame press and release flags, and a performed
 * event.
 */
using UnityEngine;

namespace InputActionsSystem
{
    public interface IButtonInput
    {
        event System.Action<ButtonInputContext> Performed;
        bool IsPressed { get; }
        bool WasPressedThisFrame { get; }
        bool WasReleasedThisFrame { get; }
    }
}
