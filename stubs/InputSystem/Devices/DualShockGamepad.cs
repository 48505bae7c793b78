// Stand-in for UnityEngine.InputSystem.DualShock.DualShockGamepad (Input System package): a PlayStation
// gamepad; feed input to "<DualShockGamepad>/..." to bring one in.
namespace UnityEngine.InputSystem.DualShock
{
    public class DualShockGamepad : Gamepad
    {
        internal DualShockGamepad()
        {
        }
    }
}
