// Stand-in for UnityEngine.InputSystem.Gamepad (Input System package): a gamepad, present once input
// has been fed to one. It has no motors here, so rumble requests are accepted and have no effect.
namespace UnityEngine.InputSystem
{
    public class Gamepad : InputDevice
    {
        internal Gamepad()
        {
        }

        // The gamepad that last received input; null while there is none.
        public static Gamepad current { get; internal set; }

        public void SetMotorSpeeds(float lowFrequency, float highFrequency)
        {
        }

        internal override void MakeCurrent() => current = this;
    }
}
