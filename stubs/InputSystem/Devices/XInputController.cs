// Stand-in for UnityEngine.InputSystem.XInput.XInputController (Input System package): an Xbox
// gamepad; feed input to "<XInputController>/..." to bring one in.
namespace UnityEngine.InputSystem.XInput
{
    public class XInputController : Gamepad
    {
        internal XInputController()
        {
        }
    }
}
