// Stand-in for UnityEngine.InputSystem.Mouse (Input System package): a mouse, present once input has
// been fed to one. position holds the last fed pointer position; delta holds the fed motion for the
// frame it was fed in and returns to zero after it, as the engine's per-frame delta does.
using UnityEngine.InputSystem.Controls;

namespace UnityEngine.InputSystem
{
    public class Mouse : InputDevice
    {
        internal Mouse()
        {
        }

        // The mouse that last received input; null while there is none.
        public static Mouse current { get; internal set; }

        public Vector2Control position => (Vector2Control)GetControl("position");

        public Vector2Control delta => (Vector2Control)GetControl("delta");

        public ButtonControl leftButton => (ButtonControl)GetControl("leftButton");

        internal override void MakeCurrent() => current = this;
    }
}
