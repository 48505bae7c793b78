// Stand-in for UnityEngine.InputSystem.InputDeviceChange (Input System package): what happened to a
// device. Devices appear when input is first fed to them and are never removed.
namespace UnityEngine.InputSystem
{
    public enum InputDeviceChange
    {
        Added,
    }
}
