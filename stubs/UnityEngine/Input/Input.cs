// Stand-in for UnityEngine.Input (the legacy input manager). It reads the devices that input is fed
// to through the Input System stand-in (UnityEngine.InputSystem.InputSystem.FeedInput): the current
// mouse's position (the origin while there is no mouse) and its buttons (0 left, 1 right, 2 middle),
// and the current keyboard's keys, a KeyCode naming the key as the Input System does (T is "t",
// Alpha1 "1", KeypadPlus "numpadPlus"). A key or button is held while its control is pressed and
// down only in the frame its press was applied in.
using UnityEngine.InputSystem;
using UnityEngine.InputSystem.Controls;

namespace UnityEngine
{
    public static class Input
    {
        private static readonly string[] MouseButtons = { "leftButton", "rightButton", "middleButton" };

        public static Vector3 mousePosition => Mouse.current == null ? Vector3.zero : (Vector3)Mouse.current.position.value;

        public static bool GetKey(KeyCode key)
        {
            return Key(key)?.isPressed == true;
        }

        public static bool GetKeyDown(KeyCode key)
        {
            return Key(key)?.wasPressedThisFrame == true;
        }

        public static bool GetMouseButton(int button)
        {
            return MouseButton(button)?.isPressed == true;
        }

        public static bool GetMouseButtonDown(int button)
        {
            return MouseButton(button)?.wasPressedThisFrame == true;
        }

        // The control is null while no input has been fed to it.
        private static ButtonControl Key(KeyCode key)
        {
            return Keyboard.current?.FindChild(key.ToString().Replace("Alpha", "").Replace("Keypad", "Numpad")) as ButtonControl;
        }

        private static ButtonControl MouseButton(int button)
        {
            return button >= 0 && button < MouseButtons.Length ? Mouse.current?.FindChild(MouseButtons[button]) as ButtonControl : null;
        }
    }
}
