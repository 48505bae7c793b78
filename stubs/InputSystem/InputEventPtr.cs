// Stand-in for UnityEngine.InputSystem.LowLevel.InputEventPtr (Input System package): a pointer to the
// raw device event behind a notification. Input here is fed as control values, not raw events, so
// there is no event memory to point at and the value carries nothing.
namespace UnityEngine.InputSystem.LowLevel
{
    public readonly struct InputEventPtr
    {
    }
}
