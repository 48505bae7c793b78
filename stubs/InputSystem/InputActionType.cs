// Stand-in for UnityEngine.InputSystem.InputActionType (Input System package): how an action turns
// control values into callbacks. Button: started when actuated, performed at the press point,
// canceled on release. Value: started when actuated, performed on each change, canceled at rest.
// PassThrough: performed on every change.
namespace UnityEngine.InputSystem
{
    internal enum InputActionType
    {
        Value,
        Button,
        PassThrough,
    }
}
