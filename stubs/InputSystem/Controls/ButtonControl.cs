// Stand-in for UnityEngine.InputSystem.Controls.ButtonControl (Input System package): a key, a button
// or a direction of a stick. It counts as pressed from the press point (0.5) up; the frame a press
// or release happened in is kept for wasPressedThisFrame and wasReleasedThisFrame.
namespace UnityEngine.InputSystem.Controls
{
    public class ButtonControl : AxisControl
    {
        internal const float PressPoint = 0.5f;

        private int pressedFrame = -1;
        private int releasedFrame = -1;

        internal ButtonControl(string name, InputControl parent) : base(name, parent)
        {
        }

        public bool isPressed => value >= PressPoint;

        public bool wasPressedThisFrame => pressedFrame == Time.frameCount;

        public bool wasReleasedThisFrame => releasedFrame == Time.frameCount;

        // Set when the button went down, until the Input System has told onAnyButtonPress.
        internal bool pressPending;

        internal override void OnValueChanged(float oldValue)
        {
            var wasPressed = oldValue >= PressPoint;
            if (isPressed && !wasPressed)
            {
                pressedFrame = InputSystem.EventFrame;
                pressPending = true;
            }
            else if (!isPressed && wasPressed)
            {
                releasedFrame = InputSystem.EventFrame;
            }
        }
    }
}
