// Stand-in for UnityEngine.InputSystem.InputActionPhase (Input System package): where an action or an
// interaction stands between its callbacks.
namespace UnityEngine.InputSystem
{
    public enum InputActionPhase
    {
        Disabled,
        Waiting,
        Started,
        Performed,
        Canceled,
    }
}
